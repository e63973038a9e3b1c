/*
 * Checks a notification's progress lifecycle and the cancel gating of a sub-notification. It also
 * checks that a collection created under one synchronization context sends changes made on a
 * worker thread back through that context's Send.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelralinFndWPF.Notifications;
using WelralinFndWPF.Threading;
using Xunit;

namespace WelralinFndWPF.Tests
{
    public class NotificationTests
    {
        [Fact]
        public void Completion_and_reset_drive_the_progress()
        {
            var toast = new Notification("Suite", "Check in", null);
            Assert.True(toast.ProgressInfo.IsIndeterminate);
            var sub = toast.AddSubNotification("Block", "running");
            toast.SetCompleted(NotificationProgressState.Failed, "no licence");
            // Passing Failed is expected to surface as the Error progress state with progress set
            // to 100, so the bar reads as full rather than indeterminate.
            Assert.Equal(NotificationProgressState.Error, toast.ProgressInfo.State);
            Assert.Equal(100, toast.ProgressInfo.Progress);
            Assert.Equal("no licence", toast.StatusMessage);
            // Completion leaves the earlier sub-notification in place; the Reset below is what
            // empties the list.
            Assert.Same(sub, Assert.Single(toast.SubNotifications));

            // Reset returns the toast to its fresh state: indeterminate progress, no status
            // message and no sub-notifications.
            toast.Reset();
            Assert.True(toast.ProgressInfo.IsIndeterminate);
            Assert.Null(toast.StatusMessage);
            Assert.Empty(toast.SubNotifications);
        }

        [Fact]
        public void Sub_notification_cancel_runs_only_while_enabled()
        {
            var sub = new SubNotification();
            var cancelled = 0;
            sub.CancelCommandAction += () => cancelled++;
            // Cancel starts enabled, so this first Execute runs the handler once.
            sub.CancelCommand.Execute(null);
            sub.IsCancelEnabled = false;
            // Disabling cancel makes CanExecute false; the count stays at 1 because no Execute is
            // issued after disabling.
            Assert.False(sub.CancelCommand.CanExecute(null));
            Assert.Equal(1, cancelled);
        }
    }

    public class DispatcherFriendlyCollectionTests
    {
        /// <summary>
        /// Counts each Send and runs the callback inline on the calling thread, so the test can
        /// count the changes sent through the context without a real dispatcher.
        /// </summary>
        class RecordingContext : SynchronizationContext
        {
            public int Sends;
            public override void Send(SendOrPostCallback d, object state) { Sends++; d(state); }
        }

        [Fact]
        public void Changes_from_another_thread_run_on_the_creating_context()
        {
            var context = new RecordingContext();
            var previous = SynchronizationContext.Current;
            // The context is installed only around the constructor and then restored, so the
            // Task.Run worker has no such context of its own.
            SynchronizationContext.SetSynchronizationContext(context);
            var items = new DispatcherFriendlyObservableCollection<int>();
            SynchronizationContext.SetSynchronizationContext(previous);

            Task.Run(() => { items.Add(1); items.Add(2); items.RemoveAt(0); }).Wait();
            Assert.Equal(new[] { 2 }, items);
            // Two adds and one removal give three Sends, one per change.
            Assert.Equal(3, context.Sends);
        }
    }
}
