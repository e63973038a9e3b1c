/*
 * Unit tests for the WPF framework pieces: the type-keyed Messenger, RelayCommand with
 * CommandRequery, ViewModelBase notification, busy contexts and metadata validation, and the
 * tree-view item base. The nested LogOn and LogOff classes serve only as message types.
 */
using System;
using System.Collections.Generic;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using WelralinFndWPF.Metadata;
using WelralinFndWPF.Metadata.Validation.Rules;
using Xunit;

namespace WelralinFndWPF.Tests
{
    public class MessengerTests
    {
        class LogOn { }
        class LogOff { }

        [Fact]
        public void Delivers_by_type_to_registered_receivers_until_unregistered()
        {
            var messenger = new Messenger();
            var first = new object();
            var second = new object();
            var got = new List<string>();
            // Receivers are plain object tokens; second is registered for two message types.
            messenger.Register<LogOn>(first, m => got.Add("first"));
            messenger.Register<LogOn>(second, m => got.Add("second"));
            messenger.Register<LogOff>(second, m => got.Add("off"));

            messenger.Send(new LogOn());
            // Handlers run in registration order.
            Assert.Equal(new[] { "first", "second" }, got);

            got.Clear();
            // Unregistering by receiver removes all of its message types.
            messenger.Unregister(second);
            messenger.Send(new LogOn());
            messenger.Send(new LogOff());
            Assert.Equal(new[] { "first" }, got);

            got.Clear();
            // ResetAll drops every registration, including first.
            messenger.ResetAll();
            messenger.Send(new LogOn());
            Assert.Empty(got);
        }

        [Fact]
        public void Instance_is_shared()
        {
            IMessenger sender = Messenger.Instance;
            var receiver = new object();
            LogOn received = null;
            Messenger.Instance.Register<LogOn>(receiver, m => received = m);
            var message = new LogOn();
            sender.Send(message);
            // Unregistered before the assert so the shared instance does not keep the receiver if
            // the test fails.
            Messenger.Instance.Unregister(receiver);
            Assert.Same(message, received);
        }
    }

    public class RelayCommandTests
    {
        [Fact]
        public void Asks_the_predicate_and_runs_the_action()
        {
            var allowed = false;
            var runs = 0;
            var command = new RelayCommand(() => runs++, () => allowed);
            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);
            // Without a predicate a command can always execute.
            Assert.True(new RelayCommand(() => { }).CanExecute(null));
        }

        [Fact]
        public void Generic_command_passes_its_parameter()
        {
            string ran = null;
            var command = new RelayCommand<string>(s => ran = s, s => s == "yes");
            Assert.False(command.CanExecute("no"));
            Assert.True(command.CanExecute("yes"));
            command.Execute("yes");
            Assert.Equal("yes", ran);
            // A null parameter with no predicate does not throw for an int command.
            Assert.True(new RelayCommand<int>(i => { }).CanExecute(null));
        }

        [Fact]
        public void Requery_raises_CanExecuteChanged()
        {
            var command = new RelayCommand(() => { });
            var raised = 0;
            EventHandler handler = (s, e) => raised++;
            command.CanExecuteChanged += handler;
            // Raise reaches only subscribed handlers, so the count stays at 1 after unsubscribing.
            CommandRequery.Raise();
            command.CanExecuteChanged -= handler;
            CommandRequery.Raise();
            Assert.Equal(1, raised);
        }
    }

    public class ViewModelBaseTests
    {
        class Model : ViewModelBase
        {
            /// <summary>
            /// Name lists itself and FullName lists Name, a cycle; each property name must still be
            /// raised only once.
            /// </summary>
            [DependentProperties("FullName", "Name")]
            public string Name { get; set; }

            [DependentProperties("Name")]
            public string FullName => Name;

            public string User { get; set; }

            /// <summary>
            /// The mandatory rule rejects a whitespace-only User, as the validation test shows.
            /// </summary>
            public WelralinMetadata UserMetadata { get; } = new WelralinMetadata(null, new MandatoryValidationRule { Message = "User is mandatory" });

            public void Changed() => RaisePropertyChanged(() => Name);

            public bool Check() => Validate(false);
        }

        class Node : WelralinTreeViewItemBase<Node>
        {
            public int Expanded;
            public override void OnExpanedChanged() => Expanded++;
        }

        [Fact]
        public void Raises_the_property_and_its_dependents_once()
        {
            var model = new Model();
            var raised = new List<string>();
            model.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            model.Changed();
            Assert.Equal(new[] { "Name", "FullName" }, raised);
        }

        [Fact]
        public void Busy_until_every_context_is_disposed()
        {
            var model = new Model();
            // Busy contexts are counted: IsBusy stays true until the outer one is disposed too.
            var outer = model.GetBusyContext();
            using (model.GetBusyContext()) Assert.True(model.IsBusy);
            Assert.True(model.IsBusy);
            outer.Dispose();
            // Disposing a context twice does not count twice.
            outer.Dispose();
            Assert.False(model.IsBusy);
        }

        [Fact]
        public void Validate_applies_the_metadata_rule_of_each_property()
        {
            var model = new Model { User = " " };
            Assert.False(model.Check());
            model.User = "ADMIN";
            Assert.True(model.Check());
        }

        [Fact]
        public void Tree_item_reports_expansion_changes_only()
        {
            var node = new Node();
            node.IsExpanded = true;
            // Setting the same value again does not call OnExpanedChanged, so true then false
            // gives 2.
            node.IsExpanded = true;
            node.IsExpanded = false;
            Assert.Equal(2, node.Expanded);
        }
    }
}
