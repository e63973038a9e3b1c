/*
 * Tracks a batch of documents as a chain of progress snapshots. Each transition method asserts
 * that the current Status is at most InProgress. It then returns a new instance built from this
 * one through the private constructor, leaving the current instance unchanged. Per-document
 * counting happens only in NextStatus, on success, and in FailDocument, on failure. NextDocument,
 * AlmostComplete, Complete and Fail only move the document and the overall status. A small
 * extension also flips the preview flag of an IMerge.
 */
namespace JaltaRix.Welvoro.Api {
    using System;
    using JaltaRix.Welvoro.Api.Jobs;
    using JaltaRix.Helpers.Assertions;
    
    public class GenerateAndPrintProgress : Progress {
        public int Processed { get; protected set; }

        public int Successful { get; protected set; }

        public int Failed { get; protected set; }

        public int Total { get; protected set; }

        public string Document { get; private set; }

        public GenerateAndPrintDocumentStatus DocumentStatus { get; private set; }

        public GenerateAndPrintStatus Status { get; private set; }

        /// <summary>
        /// Only Fail sets this. Every other transition leaves it at its default of null, because
        /// their initializers do not copy it.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// The new progress starts with all counters at zero and no document, and Status and
        /// DocumentStatus are at their enum defaults.
        /// </summary>
        public GenerateAndPrintProgress(int total) {
            Total = total;
        }

        private GenerateAndPrintProgress(Progress previous)
            : base(previous) {
        }

        /// <summary>
        /// Advances the current document one enum step, and only the step that lands on Succeeded
        /// counts it, raising Successful and Processed together. For example, take Processed 2 and
        /// Successful 2 with the document one step before Succeeded: the result has Succeeded,
        /// Processed 3 and Successful 3. Stepping past Succeeded fails the assertion.
        /// </summary>
        public GenerateAndPrintProgress NextStatus() {
            AssertionHelper.AssertTrue(Status <= GenerateAndPrintStatus.InProgress);
            var result = new GenerateAndPrintProgress(this) {
                Processed = this.Processed,
                Successful = this.Successful,
                Failed = this.Failed,
                Total = this.Total,
                Document = this.Document,
                DocumentStatus = this.DocumentStatus + 1,
                Status = GenerateAndPrintStatus.InProgress
            };
            AssertionHelper.AssertTrue(result.DocumentStatus <= GenerateAndPrintDocumentStatus.Succeeded);
            if (result.DocumentStatus == GenerateAndPrintDocumentStatus.Succeeded)
                result.Successful++;
            if (result.DocumentStatus == GenerateAndPrintDocumentStatus.Succeeded)
                result.Processed++;
            return result;
        }

        /// <summary>
        /// Counts the current document as processed and failed without changing its DocumentStatus.
        /// For example, Processed 3 and Failed 0 become Processed 4 and Failed 1, and Successful is
        /// untouched.
        /// </summary>
        public GenerateAndPrintProgress FailDocument() {
            AssertionHelper.AssertTrue(Status <= GenerateAndPrintStatus.InProgress);
            var result = new GenerateAndPrintProgress(this) {
                Processed = this.Processed + 1,
                Successful = this.Successful,
                Failed = this.Failed + 1,
                Total = this.Total,
                Document = this.Document,
                DocumentStatus = this.DocumentStatus
            };
            AssertionHelper.AssertTrue(result.DocumentStatus <= GenerateAndPrintDocumentStatus.Succeeded);
            result.Status = GenerateAndPrintStatus.InProgress;
            return result;
        }

        /// <summary>
        /// Switches to a new document at Initializing without touching any counter. That document
        /// is counted only later, when it succeeds in NextStatus or fails in FailDocument.
        /// </summary>
        public GenerateAndPrintProgress NextDocument(string document) {
            AssertionHelper.AssertTrue(Status <= GenerateAndPrintStatus.InProgress);
            return new GenerateAndPrintProgress(this) {
                Processed = this.Processed,
                Successful = this.Successful,
                Failed = this.Failed,
                Total = this.Total,
                Document = document,
                DocumentStatus = GenerateAndPrintDocumentStatus.Initializing,
                Status = GenerateAndPrintStatus.InProgress
            };
        }

        /// <summary>
        /// Clears the document like Complete does but keeps Status at InProgress, so further
        /// transitions still pass the assertion.
        /// </summary>
        public GenerateAndPrintProgress AlmostComplete() {
            AssertionHelper.AssertTrue(Status <= GenerateAndPrintStatus.InProgress);
            return new GenerateAndPrintProgress(this) {
                Processed = this.Processed,
                Successful = this.Successful,
                Failed = this.Failed,
                Total = this.Total,
                Document = null,
                DocumentStatus = GenerateAndPrintDocumentStatus.NoChange,
                Status = GenerateAndPrintStatus.InProgress
            };
        }

        public GenerateAndPrintProgress Complete() {
            AssertionHelper.AssertTrue(Status <= GenerateAndPrintStatus.InProgress);
            return new GenerateAndPrintProgress(this) {
                Processed = this.Processed,
                Successful = this.Successful,
                Failed = this.Failed,
                Total = this.Total,
                Document = null,
                DocumentStatus = GenerateAndPrintDocumentStatus.NoChange,
                Status = GenerateAndPrintStatus.Completed
            };
        }

        public GenerateAndPrintProgress Fail(Exception ex) {
            AssertionHelper.AssertTrue(Status <= GenerateAndPrintStatus.InProgress);
            return new GenerateAndPrintProgress(this) {
                Processed = this.Processed,
                Successful = this.Successful,
                Failed = this.Failed,
                Total = this.Total,
                Document = null,
                DocumentStatus = GenerateAndPrintDocumentStatus.NoChange,
                Status = GenerateAndPrintStatus.Failed,
                Error = ex
            };
        }
    }

    public static class IMergeExtensions {
        /// <summary>
        /// Flips IsPreviewingResults in place and returns the same instance so that calls can be
        /// chained.
        /// </summary>
        public static IMerge TogglePreviewResults(this IMerge @this) {
            @this.IsPreviewingResults = !@this.IsPreviewingResults;
            return @this;
        }
    }
}
