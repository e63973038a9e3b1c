/*
 * Declares the public contract of a Word mail merge over business objects. An IMerge owns a
 * document, its merge fields, a navigator over the merged records and a data source, and each of
 * these parts points back to the same merge through its Merge property. The operations return the
 * merge itself, so calls can be chained, as in Validate followed by Generate. Long operations
 * report through a callback that takes a progress value and returns a bool. The Before events give
 * their handlers an IEventControl through which the Word operation can be cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using JaltaRix.Welvoro.Api.Events;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaRix.Welvoro.Api
{
    public delegate void MergeInitiatedEventHandler(Word.Document document, IMerge merge);
    public delegate void BeforeMergeEventHandler(Word.Document document, IEventControl control);
    /// <summary>
    /// Raised for each record before it is merged; the handler gets the record index as zbIndex and
    /// can cancel through the control.
    /// </summary>
    public delegate void BeforeRecordMergeEventHandler(int zbIndex, Word.Document document, IEventControl control);
    public delegate void AfterRecordMergeEventHandler(int zbIndex, Word.Document document);
    /// <summary>
    /// Handlers receive both the main document and the document the merge produced.
    /// </summary>
    public delegate void AfterMergeEventHandler(Word.Document document, Word.Document result);
    /// <summary>
    /// Both the old and the new value are passed, so a handler can compare them without keeping its
    /// own copy.
    /// </summary>
    public delegate void IsPreviewingResultsChangedHandler(bool old, bool @new);
    public delegate void CurrentChangedHandler(int old, int @new);

    /// <summary>The progress compares statuses by order: a status at or before Started is still running.</summary>
    public enum PrintStatus { InProgress, Started, Completed, Failed }
    /// <summary>
    /// The document-level enums list the stages of one document in declaration order, with the
    /// success stage last.
    /// </summary>
    public enum PrintDocumentStatus { Initializing, Downloading, Printing, Succeeded }
    public enum SendStatus { Started, InProgress, Completed, Failed }
    public enum SendDocumentStatus { Initializing, Sending, Succeeded }
    public enum GenerateAndPrintStatus { Started, InProgress, Completed, Failed }
    /// <summary>
    /// NoChange is declared first, so it is the enum's default value, 0.
    /// </summary>
    public enum GenerateAndPrintDocumentStatus { NoChange, Initializing, Generating, Uploading, Printing, Succeeded }

    /// <summary>A Word mail merge of business objects into one main document.</summary>
    public interface IMerge
    {
        Guid Id { get; }
        Word.Document Document { get; }
        IMergeFields Fields { get; }
        IMergeNavigator Navigator { get; }
        IMergeDataSource DataSource { get; }
        bool IsValid { get; }
        bool IsPreviewingResults { get; set; }
        CultureInfo Locale { get; set; }

        IMerge Validate();
        IMerge Generate(Func<PrintProgress, bool> progress_callback);
        IMerge Print(string printer, List<Domain.Notice> notices, List<Domain.WelvoroAttachment> attachments, Func<PrintProgress, bool> progress_callback);
        IMerge PrintLabels(string printer);
        IMerge Send(Func<SendProgress, bool> progress_callback);

        event BeforeMergeEventHandler BeforeMerge;
        event BeforeRecordMergeEventHandler BeforeRecordMerge;
        event AfterRecordMergeEventHandler AfterRecordMerge;
        event AfterMergeEventHandler AfterMerge;
        event IsPreviewingResultsChangedHandler IsPreviewingResultsChanged;
    }

    /// <summary>
    /// The typed merge hides the untyped DataSource with a typed one; code that holds only an
    /// IMerge still sees the untyped property.
    /// </summary>
    public interface IMerge<T> : IMerge
    {
        new IMergeDataSource<T> DataSource { get; }
    }

    public interface IMergeNavigator
    {
        IMerge Merge { get; }
        int Current { get; set; }
        IMergeNavigator GoToFirst();
        IMergeNavigator GoToPrevious();
        IMergeNavigator GoToNext();
        IMergeNavigator GoToLast();
        IMergeNavigator GoToIndex(int zbWdIndex);
        event CurrentChangedHandler CurrentChanged;
    }

    /// <summary>
    /// Records and SelectedRecords are read-only collections, so callers cannot add or remove
    /// records through them.
    /// </summary>
    public interface IMergeDataSource : IEnumerable<IMergeRecord>
    {
        IMerge Merge { get; }
        /// <summary>
        /// Raw is the data source's only settable member and takes any IEnumerable.
        /// </summary>
        IEnumerable Raw { get; set; }
        /// <summary>
        /// Schema lists, as reflection PropertyInfo objects, the properties that fields and record
        /// values are keyed by.
        /// </summary>
        ReadOnlyCollection<PropertyInfo> Schema { get; }
        ReadOnlyCollection<IMergeRecord> Records { get; }
        ReadOnlyCollection<IMergeRecord> SelectedRecords { get; }
    }

    public interface IMergeDataSource<T> : IMergeDataSource
    {
        new IMerge<T> Merge { get; }
    }

    public interface IMergeFields : IEnumerable<IMergeField>
    {
        IMerge Merge { get; }
        IMergeFields Add(Word.Range range, string name);
        IMergeFields Delete(IMergeField field);
    }

    public interface IMergeField
    {
        IMerge Merge { get; }
        Word.Range Range { get; }
        PropertyInfo Schema { get; }
        void Delete();
    }

    public interface IMergeRecord
    {
        object Raw { get; }
        ReadOnlyCollection<PropertyInfo> Schema { get; }
        /// <summary>
        /// Fields maps each schema property to its value as text, while Tables maps a property to a
        /// nested list of records, so one record can carry child rows.
        /// </summary>
        Dictionary<PropertyInfo, string> Fields { get; }
        Dictionary<PropertyInfo, List<IMergeRecord>> Tables { get; }
    }
}

namespace JaltaRix.Welvoro.Api.Events
{
    /// <summary>Lets an event handler cancel the Word operation that raised it.</summary>
    public interface IEventControl
    {
        bool IsCancelled { get; }
        void Cancel();
    }
}
