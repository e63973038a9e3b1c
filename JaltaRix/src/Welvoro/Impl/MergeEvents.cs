/*
 * Connects the merge and its parts to Word's application-level events. Merge hooks the four mail
 * merge events and selection changes, and the navigator and the data source each react to
 * selection changes. MergeFields hooks both Word and the merge's own events. Merge.HookUpEvents is
 * the call that triggers the fields' subscriptions.
 */
using Word = Microsoft.Office.Interop.Word;

namespace JaltaRix.Welvoro.Impl
{
    // Wiring of the Word application events to the handlers of the merge's parts.
    public partial class Merge
    {
        private void HookUpEvents()
        {
            var app = (Word.ApplicationEvents4_Event)ad.Application;
            app.MailMergeBeforeMerge += Application_MailMergeBeforeMerge;
            app.MailMergeBeforeRecordMerge += Application_MailMergeBeforeRecordMerge;
            app.MailMergeAfterRecordMerge += Application_MailMergeAfterRecordMerge;
            app.MailMergeAfterMerge += Application_MailMergeAfterMerge;
            app.WindowSelectionChange += CheckIsPreviewingResultsChanged;
            // MergeFields reads Merge.Navigator here, so the navigator has to exist before this
            // call or the subscription throws.
            Fields.HookUpEvents();
        }
    }

    public partial class MergeNavigator
    {
        private void HookUpEvents()
        {
            ((Word.ApplicationEvents4_Event)app).WindowSelectionChange += RefreshCurrentIfNecessary;
        }
    }

    public partial class MergeDataSource
    {
        private void HookUpEvents()
        {
            var app = (Word.ApplicationEvents4_Event)ad.Application;
            app.DocumentBeforeClose += DisconnectDocumentFromDatasource;
            app.WindowSelectionChange += RecreateDatasourceIfQueryStringHasChanged;
            app.WindowSelectionChange += EvictSelectedRecordsCache;
        }
    }

    public partial class MergeFields
    {
        /// <summary>
        /// The constructor only stores the merge; the subscriptions wait until Merge.HookUpEvents
        /// calls HookUpEvents.
        /// </summary>
        public MergeFields(Merge merge)
        {
            Merge = merge;
        }

        internal void HookUpEvents()
        {
            ((Word.ApplicationEvents4_Event)app).WindowSelectionChange += ExpandTableFieldsOnSelectionChange;
            Merge.IsPreviewingResultsChanged += RenderTableFieldsOnPreviewChange;
            Merge.Navigator.CurrentChanged += RenderTableFieldsOnRecordChange;
        }
    }
}
