/*
 * Tracks print progress as a chain of snapshots. Each transition asserts that the current Status
 * is not ordered after PrintStatus.Started, then builds a new PrintProgress from this one through
 * the private constructor and copies the counters, leaving the original unchanged. A run starts
 * from the public constructor with only Total set, moves to each document with NextDocument, and
 * steps that document forward with NextStatus or drops it with FailDocument. It ends with Complete
 * or Fail, while AlmostComplete clears the document but stays InProgress.
 */
namespace JaltaRix.Welvoro.Api
{
    using System;
    using Helpers.Assertions;
    using Jobs;

    public class PrintProgress : Progress
    {
        public int Processed { get; protected set; }
        public int Successful { get; protected set; }
        public int Failed { get; protected set; }
        public int Total { get; protected set; }
        public string Document { get; private set; }
        public PrintDocumentStatus DocumentStatus { get; private set; }
        public PrintStatus Status { get; private set; }
        public Exception Error { get; private set; }
        /// <summary>
        /// Settable from outside, but none of the transition methods copy it, so each new snapshot
        /// starts without it unless it is set again; StringException below behaves the same way.
        /// </summary>
        public string DocNo { get; set; }

        public string StringException { get; set; }

        /// <summary>
        /// Counters, Document, DocumentStatus and Status keep their default values; only Total is
        /// set.
        /// </summary>
        public PrintProgress(int total)
        {
            Total = total;
        }

        /// <summary>
        /// Passes the previous snapshot to the Progress base; the fields declared here are copied
        /// by each caller's object initializer, not by this constructor.
        /// </summary>
        PrintProgress(Progress previous) : base(previous)
        {
        }

        public PrintProgress NextStatus()
        {
            AssertionHelper.AssertTrue(Status <= PrintStatus.Started);
            var result = new PrintProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = Document,
                DocumentStatus = DocumentStatus + 1,
                Status = PrintStatus.InProgress
            };
            // DocumentStatus + 1 advances the enum by one step, and this check keeps it from going
            // past Succeeded.
            AssertionHelper.AssertTrue(result.DocumentStatus <= PrintDocumentStatus.Succeeded);
            // Reaching Succeeded counts the document once as both successful and processed; for
            // example, Processed 2 and Successful 2 become 3 and 3. Earlier steps leave the
            // counters alone.
            if (result.DocumentStatus == PrintDocumentStatus.Succeeded) result.Successful++;
            if (result.DocumentStatus == PrintDocumentStatus.Succeeded) result.Processed++;
            return result;
        }

        /// <summary>
        /// Counts the current document as processed and failed, for example Processed 3 and Failed
        /// 0 become 4 and 1. DocumentStatus stays at the step where the document failed.
        /// </summary>
        public PrintProgress FailDocument()
        {
            AssertionHelper.AssertTrue(Status <= PrintStatus.Started);
            var result = new PrintProgress(this)
            {
                Processed = Processed + 1,
                Successful = Successful,
                Failed = Failed + 1,
                Total = Total,
                Document = Document,
                DocumentStatus = DocumentStatus,
            };
            AssertionHelper.AssertTrue(result.DocumentStatus <= PrintDocumentStatus.Succeeded);
            result.Status = PrintStatus.InProgress;
            return result;
        }

        public PrintProgress NextDocument(string document)
        {
            // Starts the next document at Initializing without changing the counters. A document
            // counts toward Processed only when NextStatus reaches Succeeded or when FailDocument
            // runs.
            AssertionHelper.AssertTrue(Status <= PrintStatus.Started);
            return new PrintProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = document,
                DocumentStatus = PrintDocumentStatus.Initializing,
                Status = PrintStatus.InProgress
            };
        }

        public PrintProgress AlmostComplete()
        {
            // Clears Document and resets DocumentStatus to its default, while Status stays
            // InProgress and the counters are kept.
            AssertionHelper.AssertTrue(Status <= PrintStatus.Started);
            return new PrintProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = null,
                DocumentStatus = default(PrintDocumentStatus),
                Status = PrintStatus.InProgress
            };
        }

        public PrintProgress Complete()
        {
            // Same as AlmostComplete, except that Status becomes Completed.
            AssertionHelper.AssertTrue(Status <= PrintStatus.Started);
            return new PrintProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = null,
                DocumentStatus = default(PrintDocumentStatus),
                Status = PrintStatus.Completed
            };
        }

        public PrintProgress Fail(Exception ex)
        {
            // Ends the run as Failed and stores the exception in Error; this is the only
            // transition that sets Error.
            AssertionHelper.AssertTrue(Status <= PrintStatus.Started);
            return new PrintProgress(this)
            {
                Processed = Processed,
                Successful = Successful,
                Failed = Failed,
                Total = Total,
                Document = null,
                DocumentStatus = default(PrintDocumentStatus),
                Status = PrintStatus.Failed,
                Error = ex
            };
        }
    }
}
