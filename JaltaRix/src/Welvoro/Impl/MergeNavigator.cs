/*
 * Tracks and moves the active mail-merge record of a Word document, exposing it as a zero-based
 * index. Word's ActiveRecord is one-based for real records and uses negative enum members for
 * first, last, next and previous. Each GoTo method therefore sets ActiveRecord and then calls
 * RefreshCurrent, which reads the position back and converts it. The Current setter writes to Word
 * only when the position differs, then updates the cached _current and raises CurrentChanged with
 * the old and new values.
 */
using System.Runtime.InteropServices;
using JaltaRix.Welvoro.Api;
using JaltaRix.Welvoro.Api.Events;
using Microsoft.Office.Interop.Word;

namespace JaltaRix.Welvoro.Impl
{
    public partial class MergeNavigator : IMergeNavigator
    {
        public Merge Merge { get; private set; }
        IMerge IMergeNavigator.Merge { get { return this.Merge; } }

        private Application app { get { return ad.Application; } }
        private Document ad { get { return Merge.Document; } }
        private MailMerge mm { get { return ad.MailMerge; } }
        private MailMergeDataSource ds { get { return mm.DataSource; } }
        public MailMergeDataSource Native { get { return ds; } }
        
        /// <summary>
        /// Stays -1 until the first refresh; otherwise it is the zero-based record index, or a
        /// negative ActiveRecord value passed through unchanged.
        /// </summary>
        private int _current = -1;
        public MergeNavigator(Merge merge)
        {
            this.Merge = merge;
            HookUpEvents();
        }

        public IMergeNavigator GoToFirst() { ds.ActiveRecord = WdMailMergeActiveRecord.wdFirstRecord; RefreshCurrent(); return this; }
        /// <summary>
        /// A COMException from the move is swallowed, and the finally still resyncs Current with
        /// whatever record Word now holds.
        /// </summary>
        public IMergeNavigator GoToPrevious() { try { ds.ActiveRecord = WdMailMergeActiveRecord.wdPreviousRecord; } catch (COMException){} finally { RefreshCurrent(); } return this; }
        public IMergeNavigator GoToNext() { try { ds.ActiveRecord = WdMailMergeActiveRecord.wdNextRecord; } catch (COMException){} finally { RefreshCurrent(); } return this; }
        public IMergeNavigator GoToLast() { ds.ActiveRecord = WdMailMergeActiveRecord.wdLastRecord; RefreshCurrent(); return this; }
        /// <summary>
        /// The index passes through the Current setter, which writes index + 1 to Word; the refresh
        /// then re-reads the record Word actually selected.
        /// </summary>
        public IMergeNavigator GoToIndex(int zbWdIndex) { Current = zbWdIndex; RefreshCurrent(); return this; }
        public int Current
        {
            get
            {
                return _current;
            }
            set
            {
                var newCurrent = value;
                var curr = (int)mm.DataSource.ActiveRecord;
                // A zero ActiveRecord ends the setter early, without touching _current or firing
                // the event. Positive values are one-based: Word record 3 becomes index 2.
                if (curr == 0) { return; }
                if (curr > 0) { curr -= 1; }
                if (curr != newCurrent) 
                {
                    var mm_newCurrent = newCurrent;
                    // Converts back to one-based numbering, so index 4 becomes record 5; negative
                    // values go to Word unchanged as enum members.
                    if (mm_newCurrent >= 0) { mm_newCurrent += 1; }
                    mm.DataSource.ActiveRecord = (WdMailMergeActiveRecord)mm_newCurrent;
                }
                if (newCurrent != _current) { var oldCurrent = _current; _current = newCurrent; FireCurrentChanged(oldCurrent, newCurrent); }
            }
        }

        private void RefreshCurrent()
        {
            var curr = (int)mm.DataSource.ActiveRecord;
            if (curr > 0) { curr -= 1; }
            Current = curr;
        }

        public event CurrentChangedHandler CurrentChanged;
        private void FireCurrentChanged(int old, int @new)
        {
            if (CurrentChanged != null)
            {
                CurrentChanged(old, @new);
            }
        }

        private void RefreshCurrentIfNecessary(Selection sel)
        {
            // Only the merge that MergeApi reports as active for this document resyncs on a
            // selection change.
            if (MergeApi.ActiveMerge(ad) == Merge)
            {
                RefreshCurrent();
            }
        }
    }
}
