/*
 * Records a send run's counters, the current document, that document's stage and the overall
 * status. Every transition method first checks that Status is at or before InProgress in
 * SendStatus order. It then returns a new snapshot linked to the current one through Previous,
 * copying the counters and changing only what the step changes; the current object is never
 * modified. NextDocument starts a document, NextStatus moves it one stage forward and FailDocument
 * ends it as failed. AlmostComplete, Complete and Fail close out the run.
 */
using System;

using JaltaRix.Welvoro.Api.Jobs;
using JaltaRix.Helpers.Assertions;

namespace JaltaRix.Welvoro.Api
{
    public class SendProgress : Progress
    {
        /// <summary>
        /// Processed rises only when a document succeeds in NextStatus or fails in FailDocument.
        /// From a fresh start it therefore equals Successful plus Failed, and Total is never
        /// changed after construction.
        /// </summary>
        public int Processed { get; protected set; }
        public int Successful { get; protected set; }
        public int Failed { get; protected set; }
        public int Total { get; protected set; }

        public string Document { get; private set; }
        public SendDocumentStatus DocumentStatus { get; private set; }
        public SendStatus Status { get; private set; }
        public Exception Error { get; private set; }

        public SendProgress(int total)
        {
            Total = total;
        }

        /// <summary>
        /// Used by every transition; it links to the earlier snapshot and takes a fresh timestamp,
        /// while the caller's object initializer copies the values. Each snapshot keeps its
        /// predecessor reachable, so the chain grows with every step.
        /// </summary>
        private SendProgress(Progress previous)
            : base(previous)
        {
        }

        /// <summary>
        /// Moves the current document one SendDocumentStatus stage forward by enum arithmetic; the
        /// second assertion checks that this does not step past Succeeded.
        /// </summary>
        public SendProgress NextStatus()
        {
            AssertionHelper.AssertTrue(Status <= SendStatus.InProgress);

            var progress = new SendProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = Document,
                DocumentStatus = DocumentStatus + 1,
                Status = SendStatus.InProgress
            };

            AssertionHelper.AssertTrue(progress.DocumentStatus <= SendDocumentStatus.Succeeded);

            // Reaching Succeeded counts the document once: Processed 3 and Successful 2 become 4
            // and 3. Another NextStatus from Succeeded would go past it, which the assertion above
            // checks against.
            if (progress.DocumentStatus == SendDocumentStatus.Succeeded)
                progress.Successful++;

            if (progress.DocumentStatus == SendDocumentStatus.Succeeded)
                progress.Processed++;

            return progress;
        }

        public SendProgress FailDocument()
        {
            AssertionHelper.AssertTrue(Status <= SendStatus.InProgress);

            // The document counts as processed and failed, so Processed 3 and Failed 1 become 4
            // and 2. The stage stays at the one where the document failed.
            var progress = new SendProgress(this)
            {
                Processed = Processed + 1,
                Successful = Successful,
                Failed = Failed + 1,
                Total = Total,
                Document = Document,
                DocumentStatus = DocumentStatus
            };

            AssertionHelper.AssertTrue(progress.DocumentStatus <= SendDocumentStatus.Succeeded);

            progress.Status = SendStatus.InProgress;

            return progress;
        }

        /// <summary>
        /// Records the new name and resets the stage to Initializing with counters untouched, so a
        /// previous document that never reached Succeeded or went through FailDocument is not
        /// counted anywhere.
        /// </summary>
        public SendProgress NextDocument(string document)
        {
            AssertionHelper.AssertTrue(Status <= SendStatus.InProgress);

            return new SendProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = document,
                DocumentStatus = SendDocumentStatus.Initializing,
                Status = SendStatus.InProgress
            };
        }

        /// <summary>
        /// Gives the same values as Complete except that Status stays InProgress, so every
        /// transition method's status check still passes afterwards; the document is cleared.
        /// </summary>
        public SendProgress AlmostComplete()
        {
            AssertionHelper.AssertTrue(Status <= SendStatus.InProgress);

            return new SendProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = null,
                DocumentStatus = SendDocumentStatus.Initializing,
                Status = SendStatus.InProgress
            };
        }

        public SendProgress Complete()
        {
            AssertionHelper.AssertTrue(Status <= SendStatus.InProgress);

            return new SendProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = null,
                DocumentStatus = SendDocumentStatus.Initializing,
                Status = SendStatus.Completed
            };
        }

        /// <summary>
        /// Marks the whole run failed and keeps the exception in Error. The per-document Failed
        /// counter is left unchanged and Document is cleared.
        /// </summary>
        public SendProgress Fail(Exception ex)
        {
            AssertionHelper.AssertTrue(Status <= SendStatus.InProgress);

            return new SendProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = null,
                DocumentStatus = SendDocumentStatus.Initializing,
                Status = SendStatus.Failed,
                Error = ex
            };
        }
    }
}
