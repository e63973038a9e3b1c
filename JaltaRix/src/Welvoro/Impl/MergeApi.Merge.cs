/*
 * Wraps a Word mail-merge document and its record source, and drives per-record work over it: it
 * validates selections and text lengths, exports each merged record to PDF, uploads and prints it,
 * prints labels, and sends SMS or e-mail. Navigator.Current and IsPreviewingResults are shared
 * state, because GenerateDocument and SendDocument read whichever record the navigator shows.
 * IterateDataSource positions the navigator, turns preview on, calls the Job hooks in a fixed
 * order, and then restores position, preview and field-code display before saving. Changes of
 * preview or record dim the content controls that the current record's communication method does
 * not use.
 */
using System;
using System.Collections;
using Word = Microsoft.Office.Interop.Word;
using Welralin.Fnd.Base;
using System.Windows;
using JaltaRix.Domain;
using System.Xml.Linq;
using System.ComponentModel;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using pdf = iTextSharp.text.pdf;
using JaltaRix.Helpers.Functional;
using JaltaRix.Welvoro.Api;
using System.Reflection;
using JaltaRix.Helpers;
using JaltaRix.Helpers.Reflection;
using System.Threading;
using JaltaRix.Helpers.Strings;
using JaltaRix.Helpers.Assertions;
using System.Linq;
using System.Collections.Generic;
using JaltaRix.Welvoro.Api.Jobs;
using JaltaRix.Welvoro.Api.Events;
using JaltaRix.Helpers.Word;
using JaltaRix.Welvoro.Impl.Events;
using JaltaRix.Helpers.Traits;
using Disposable = JaltaRix.Helpers.Traits.Disposable;
using JaltaRix.Welvoro.Annotations;

namespace JaltaRix.Welvoro.Impl
{
    /// <summary>
    /// Represents a Word document that can be mail merged. Wrapper for the Word.MailMerge class.
    /// </summary>
    public partial class Merge : IMerge
    {
        /// <summary>
        /// Assigned a new Guid once in the constructor and not changed anywhere else in this class.
        /// </summary>
        public Guid Id { get; private set; }
        public Word.Document Document { get; private set; }

        /// <summary>
        /// These shorthands read through Document on each access, so they always reflect the
        /// document passed to the constructor. Native hands the same MailMerge object to callers.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application app => Document.Application;
        private Word.Document ad => Document;
        private Word.MailMerge mm => Document.MailMerge;
        public Word.MailMerge Native => mm;

        private string OriginalFilename { get; set; }

        /// <summary>
        /// Creates a mail merge wrapper for the specified word document.
        /// </summary>
        /// <param name="document">Word document that is to be mail merged.</param>
        /// <param name="dataSource">Data source that will be used for merging fields and printing reports.</param>
        public Merge(Word.Document document, IEnumerable dataSource)
            : this(document, a => new MergeDataSource(a, dataSource))
        {
        }

        /// <summary>
        /// Creates a timeless mail merge wrapper for the specified word document.
        /// </summary>
        /// <param name="document">Word document that is to be mail merged.</param>
        /// <param name="dataSource">Function that creates available data source.</param>
        protected Merge(Word.Document document, Func<Merge, MergeDataSource> dataSource)
        {
            // The order here matters. Navigator exists before the data-source factory receives
            // this, so the factory sees a Navigator but a null Fields. MergeFields is created only
            // after the merge-field codes have been rewritten by the two localizers.
            this.Id = Guid.NewGuid();
            this.Document = document.AssertNotNull();

            this.Navigator = new MergeNavigator(this);
            this.DataSource = dataSource(this);
            // CultureInfo has no == overload, so the Locale setter compares references and only
            // relocalizes when it gets a different instance.
            this.Locale = System.Globalization.CultureInfo.CurrentUICulture;
            // Both localizers run unconditionally here, so field codes are rewritten to display
            // names even when the Locale setter above did nothing.
            this.LocalizeSimpleMergeFields();
            this.LocalizeTableMergeFields();
            this.Fields = new MergeFields(this);

            // Both handlers below call DimOrUndimContentControls. It compares a (preview, record)
            // key, so repeated notifications for the same state do nothing.
            HookUpEvents();
            IsPreviewingResultsChanged += (old, @new) =>
            {
                DimOrUndimContentControls();
            };
            Navigator.CurrentChanged += (old, @new) =>
            {
                DimOrUndimContentControls();
            };
            // Saving here persists the rewritten merge-field codes and any table replacements made
            // during construction.
            document.Save();
        }

        public MergeFields Fields { get; private set; }
        IMergeFields IMerge.Fields => Fields;

        public MergeNavigator Navigator { get; private set; }
        IMergeNavigator IMerge.Navigator => Navigator;

        public MergeDataSource DataSource { get; private set; }
        IMergeDataSource IMerge.DataSource => DataSource;

        /// <summary>
        /// Reading this runs the full Validate, so it can show message dialogs and walk the
        /// navigator through the records before answering. Any exception, including the ones
        /// Validate throws after its dialogs, yields false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                try
                {
                    this.Validate();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs three checks in order and throws on the first that fails, after showing a dialog.
        /// First, every owner among the selected notices has a selected notice addressed to itself.
        /// Second, no owner has both selected and unselected notices. Third, each record's SMS and
        /// e-mail content-control text fits the limits in Communication. It returns this so calls
        /// can chain.
        /// </summary>
        public IMerge Validate()
        {
            WelralinDebug.Instance.WriteLine($"Validating document \"{ad.FullName}\"", WELRALINTraceStatus.Info);
            AssertionHelper.AssertFalse(Classifier.IsLabelsDocument(ad));
            var records = DataSource.SelectedRecords.Select(rec => rec.Raw.AssertCast<Notice>()).ToList();
            // receiver_list holds the owner names of all selected notices; owner_list holds only
            // the owners that also have a selected notice where ReceiverName equals OwnerName.
            // Example: owner A has selected notices to A and to B, and owner C has one selected
            // notice to D. receiver_list is {A, C}, owner_list is {A}, so the sets differ and C is
            // reported.
            var receiver_list = records.Select(r => r.OwnerName).ToHashSet();
            var owner_list = records.Where(r => r.OwnerName == r.ReceiverName).Select(r => r.OwnerName).ToHashSet();
            if (!Set.Equal(receiver_list, owner_list))
            {
                WelralinDebug.Instance.WriteLine("Possible mismatch in selection of receivers and owners", WELRALINTraceStatus.Warn);
                // mismatches lists exactly the owners named in the dialog, and the same text
                // becomes the exception message.
                var mismatches = Set.Except(receiver_list, owner_list).ToReadOnly();
                string msg = string.Format(Properties.Resources.errorWelvoroMissingReceivers, Environment.NewLine + mismatches.Select(s => "" + s).StringJoin(Environment.NewLine));
                OfficeDialog.ShowMessage(msg, icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Exclamation);
                throw new Exception(msg);
            }

            // Sjekker at ingen avsendere av meldinger mangler
            var unselectedNotices = DataSource.Select(rec => rec.Raw.AssertCast<Notice>()).ToList();
            // The list ends up holding the unselected notices. Remove takes out one equal element
            // per selected notice.
            foreach (var r in records)
                unselectedNotices.Remove(r);

            // Collects owners whose notices are split between selected and unselected. Example:
            // owner A has notices 1 and 2 and only 1 is selected. Notice 2 stays in
            // unselectedNotices, so A is added, and only once even if several of A's notices are
            // selected.
            var partlySelectedOwners = new List<string>();
            foreach (var r in records)
                if (unselectedNotices.Exists(n => n.OwnerName == r.OwnerName))
                {
                    // The notice found has the same OwnerName as r, so smRecipient equals
                    // r.OwnerName. Contains keeps each owner listed once.
                    var smRecipient = unselectedNotices.FirstOrDefault(n => n.OwnerName == r.OwnerName).OwnerName;
                    if (!partlySelectedOwners.Contains(smRecipient))
                        partlySelectedOwners.Add(smRecipient);
                }

            if (partlySelectedOwners.Count > 0)
            {
                var msg = string.Empty;
                foreach (var sm in partlySelectedOwners)
                {
                    msg += Environment.NewLine + sm;
                }
                OfficeDialog.ShowMessage(string.Format(Properties.Resources.errorWelvoroMissingReceivers, msg), icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Exclamation);
                throw new Exception();
            }

            // The length check walks the navigator from its first record with preview off. The
            // current record and preview state are saved first and restored in finally, even when
            // a content-control lookup throws.
            var oldZbIndex = this.Navigator.Current;
            bool oldPreview = this.IsPreviewingResults;
            var errors = new List<string>();
            try
            {
                this.IsPreviewingResults = false;
                this.Navigator.GoToFirst();
                int last = int.MinValue;
                // The loop ends when GoToNext leaves Current unchanged, which is how the end of
                // the records is detected. last starts at int.MinValue so the first pass always
                // runs.
                while (last != this.Navigator.Current)
                {
                    last = this.Navigator.Current;
                    var rec = this.DataSource.Records[last].Raw.AssertCast<Notice>();
                    // The content controls and their text are read again for each record.
                    // SingleOrDefault throws if two controls share a title, matched
                    // case-insensitively.
                    var ccs = ((Word._Document)this.ad).ContentControls.Cast<Word.ContentControl>().ToReadOnly();
                    var sms = ccs.SingleOrDefault(cc => String.Compare(cc.Title, "SMS melding", true) == 0)
                        .Fluent(cc => cc?.Range.Text);
                    // A missing control gives null and skips the check. Errors are collected
                    // across all records so one dialog lists every overlong text, each with the
                    // receiver, the limit and the actual length.
                    if (sms != null && sms.Length > Communication.MaxSmsLength)
                        errors.Add(String.Format(Properties.Resources.word_SmsTooLongText, rec.ReceiverName, Communication.MaxSmsLength, sms.Length));
                    var eml = ccs.SingleOrDefault(cc => String.Compare(cc.Title, "E post melding", true) == 0)
                        .Fluent(cc => cc?.Range.Text);
                    if (eml != null && eml.Length > Communication.MaxEmailLength)
                        errors.Add(String.Format(Properties.Resources.word_EmailTooLongText, rec.ReceiverName, Communication.MaxEmailLength, eml.Length));
                    this.Navigator.GoToNext();
                }
            }
            finally
            {
                this.IsPreviewingResults = oldPreview;
                this.Navigator.Current = oldZbIndex;
            }
            // This throws only after the navigator and preview state have been restored, so a
            // failed length check leaves both as they were.
            if (errors.IsNotEmpty())
            {
                string msg = String.Format(Properties.Resources.word_SomeFieldsTooLongText, Environment.NewLine + errors.Select(s => "  * " + s).StringJoin(Environment.NewLine));
                OfficeDialog.ShowMessage(msg, icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Exclamation);
                throw new Exception(msg);
            }
            return this;
        }

        /// <summary>
        /// _dimKey remembers the (preview, record) pair last handled, and _dimUndo holds the
        /// restore actions for the colours applied for it. A null _dimUndo means nothing is dimmed.
        /// </summary>
        Tuple<bool, int> _dimKey = null;
        IDisposable _dimUndo = null;
        /// <summary>
        /// Tuple equality is structural. Moving from (true, 2) to (true, 2) does nothing. Moving
        /// from (true, 2) to (true, 3) first disposes the old undo, which restores the colours,
        /// then dims for record 3. With preview off, the old dimming is undone and nothing new is
        /// applied.
        /// </summary>
        private void DimOrUndimContentControls()
        {
            var key = Tuple.Create(this.IsPreviewingResults, this.Navigator.Current);
            if (!object.Equals(key, this._dimKey))
            {
                this._dimKey = key;
                if (this._dimUndo != null)
                {
                    this._dimUndo.Dispose();
                    this._dimUndo = null;
                }
                if (this.IsPreviewingResults)
                    this._dimUndo = DimUnusedContentControls(this.Navigator.Current);
            }
        }

        /// <summary>
        /// Greys out the content controls that the record's CommunicationMethod does not use, and
        /// adds one restore action per greyed control to the returned chain. Example: method
        /// "Email" greys only "SMS melding", method "SMS" greys both e-mail controls, and any other
        /// value greys all three. A record whose Raw is not a Notice gets an empty chain.
        /// </summary>
        private IDisposable DimUnusedContentControls(int zbIndex)
        {
            Disposable.DisposableAction result = new Disposable.DisposableChain();
            var ccs = ((Word._Document)this.ad).ContentControls.Cast<Word.ContentControl>().ToReadOnly();
            var rec = this.DataSource.Records.Nth(zbIndex);
            if (!(rec.Raw is Notice))
                return result;
            var method = rec.Raw.AssertCast<Notice>().CommunicationMethod;
            if (string.Compare(method, "SMS", true) != 0)
            {
                var smsMelding = ccs.SingleOrDefault(cc => String.Compare(cc.Title, "SMS melding", true) == 0);
                if (smsMelding != null)
                {
                    smsMelding.Range.Font.Color = Word.WdColor.wdColorGray50;
                    // On restore the SMS text turns red instead of black when it is longer than
                    // Communication.MaxSmsLength, so an overlong message still stands out in
                    // preview.
                    result += () => smsMelding.Range.Font.Color = smsMelding.Range.Text.Length > Communication.MaxSmsLength ? Word.WdColor.wdColorRed : Word.WdColor.wdColorBlack;
                }
            }
            if (string.Compare(method, "Email", true) != 0)
            {
                var epostTittel = ccs.SingleOrDefault(cc => String.Compare(cc.Title, "E post tittel", true) == 0);
                if (epostTittel != null)
                {
                    epostTittel.Range.Font.Color = Word.WdColor.wdColorGray50;
                    result += () => epostTittel.Range.Font.Color = Word.WdColor.wdColorBlack;
                }
                var epostMelding = ccs.SingleOrDefault(cc => String.Compare(cc.Title, "E post melding", true) == 0);
                if (epostMelding != null)
                {
                    epostMelding.Range.Font.Color = Word.WdColor.wdColorGray50;
                    result += () => epostMelding.Range.Font.Color = Word.WdColor.wdColorBlack;
                }
            }
            return result;
        }

        /// <summary>
        /// Print the merged fields as separately merged documents.
        /// </summary>
        /// <param name="printer">Document printer to print to.</param>
        /// <returns>Updated merge holder.</returns>
        public IMerge PrintObsolete(string printer, List<Notice> notices, List<WelvoroAttachment> attachments, Func<PrintProgress, bool> progress_callback, bool deleteFiles, bool updateAttachments)
        {
            // Runs generate-and-print through IterateDataSource. Attachments are downloaded once
            // before the job starts. Each iteration then exports the current record to PDF,
            // uploads and prints it, prints every attachment marked ToBePrinted, and flags the
            // record SentToPrinter. Exceptions escaping the job are logged and swallowed at the
            // end, so the method returns this.
            var job = new PrintJob();
            job.JobInit = p =>
            {
                WelralinDebug.Instance.WriteLine($"Starting generate & print: document \"{ad.FullName}\", checkin = \"{true}\", printer = \"{printer}\"...", WELRALINTraceStatus.Info);
                Documents.SetPrintOutInProgress("DO");
                return p;
            };
            int iAttach = 0;
            DataAccess da = new DataAccess();
            // Only attachments marked ToBePrinted are downloaded. ORIGINAL is tried first, and
            // VIEW only when that call succeeds but returns no data. If the first call returns
            // false, DownloadedName is not set for that attachment.
            foreach (var attach in attachments.Where(a => a.ToBePrinted))
            {
                string sfilename;
                byte[] data;
                if (da.GetFileNameAndData(attach.DocClass, attach.DocNumber, attach.DocSheet, attach.DocRevision, out data, out sfilename, "ORIGINAL"))
                {
                    if (data == null)
                        da.GetFileNameAndData(attach.DocClass, attach.DocNumber, attach.DocSheet, attach.DocRevision, out data, out sfilename, "VIEW");
                    // The running counter keeps file names distinct when several attachments share
                    // a name. Example: the second attachment named "x" is saved as
                    // _WelralinAttach_2_x.pdf.
                    attach.DownloadedName = Path.Combine(Welralin.Fnd.Library.WelralinRegistry.IFSCheckOutFolder(false), $"_WelralinAttach_{++iAttach}_{sfilename}.pdf");
                    // A file left from an earlier run under the same name is removed first. When
                    // no data was found, the path is left without a file and only a warning is
                    // logged.
                    if (File.Exists(attach.DownloadedName))
                        File.Delete(attach.DownloadedName);
                    if (data != null)
                        File.WriteAllBytes(attach.DownloadedName, data);
                    else
                        WelralinDebug.Instance.WriteLine($"File data is NULL for {attach.DocClass}-{attach.DocNumber}-{attach.DocSheet}-{attach.DocRevision}", WELRALINTraceStatus.Warn);
                };
            }
            // lockedFiles collects generated PDFs that could not be deleted right away;
            // JobFinalize hands them to a background remover.
            List<string> lockedFiles = new List<string>();
            // Counted before the job so JobFinalize can tell whether this run newly brought every
            // record to SentToPrinter.
            int old_checked_in = DataSource.Raw.Cast<Notice>().Count(n => n.SentToPrinter);
            // docNo is shared across iterations. It holds the identifier of the record being
            // processed, or of the previous one if a failure happens before it is set, and the
            // failure handler reports it.
            string docNo = string.Empty;
            job.JobIterate = (i, p) =>
            {
                // i is Navigator.Current as passed by IterateDataSource, so Records.Nth(i) is the
                // record on screen, which GenerateDocument asserts.
                WelralinDebug.Instance.WriteLine($"Merging document #{i + 1} of {this.DataSource.Count()}...", WELRALINTraceStatus.Info);
                try
                {
                    var rec = this.DataSource.Records.Nth(i);
                    var obj = rec.Raw.AssertCast<Notice>();
                    docNo = $"{obj.DocClass}-{obj.DocNo}-{obj.DocSheet}-{obj.DocRev}";
                    WelralinDebug.Instance.WriteLine("Generating" + docNo);
                    p = p.NextDocument(obj.ReceiverName);
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                    JaltaRix.Events.Instance.InvokeOnPreviewWelvoroReports(true);
                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                    FileInfo fi = null;
                    PropertyInfo prop;
                    int trCount = 0;
                    // GenerateDocument is tried up to three times. The first two failures are
                    // swallowed; on the third, trCount reaches 3 and the exception goes to the
                    // outer catch, which marks the document failed.
                    while (true)
                    {
                        try
                        {
                            fi = GenerateDocument(i, $"{obj.DocClass}-{obj.DocNo}-{obj.DocSheet}-{obj.DocRev}");
                            break;
                        }
                        catch (Exception ex)
                        {
                            trCount++;
                            if (trCount == 3)
                                throw ex;
                        }
                    }
                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                    // Upload and print failures are only logged. The record still goes on to
                    // attachments and is flagged SentToPrinter.
                    try
                    {
                        Documents.Upload(obj, fi);
                        WelralinPrintInfo ap = new WelralinPrintInfo
                        {
                            Fi = fi,
                            Printer = printer,
                            Receiver = null
                        };
                        // Called directly, so the PDF is sent on this thread before the file is
                        // deleted below. Receiver is null, so no per-line sent flag is written
                        // here.
                        PdfPrinter_DoWork(null, new DoWorkEventArgs(ap));
                        p = p.NextStatus();
                        if (!progress_callback(p)) throw new JobCancelledException(p);
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                    }
                    finally
                    {
                        // With deleteFiles, a failed deletion adds the path to lockedFiles for
                        // another try later on a background worker.
                        try
                        {
                            if (deleteFiles)
                                fi.Delete();
                        }
                        catch (Exception ex)
                        {
                            lockedFiles.Add(fi.FullName);//Locked files are deleted after
                            WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Warn);
                        }
                    }
                    // Every attachment marked ToBePrinted is printed again for each record, so N
                    // records produce N copies of each. With updateAttachments, every attachment
                    // is recorded against this notice's MassComId along with its ToBePrinted flag.
                    try
                    {
                        foreach (var attach in attachments)
                        {
                            if (attach.ToBePrinted)
                            {
                                WelralinDebug.Instance.WriteLine($"Printing attachment {attach.DownloadedName}");
                                WelralinPrintInfo ap = new WelralinPrintInfo
                                {
                                    Fi = new FileInfo(attach.DownloadedName),
                                    Printer = printer,
                                    Receiver = null
                                };
                                PdfPrinter_DoWork(null, new DoWorkEventArgs(ap));
                            }
                            if (updateAttachments)
                                da.SetAttachmentSentToPrinter(obj.MassComId, attach.DocClass, attach.DocNumber, attach.DocSheet, attach.DocRevision, attach.ToBePrinted);
                        }
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                    }
                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                    // The flag is set both on the Notice and in the record's field values through
                    // reflection. JobFinalize counts the Notice flags in DataSource.Raw.
                    obj.SentToPrinter = true;
                    prop = typeof(Notice).GetProperty("SentToPrinter");
                    rec.Fields[prop] = true.ToInvariantString();
                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                }
                catch (JobCancelledException)
                {
                    WelralinDebug.Instance.WriteLine("Job was cancelled", WELRALINTraceStatus.Error);
                    throw;
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                    p = p.FailDocument();
                    p.DocNo = docNo;
                    p.StringException = ex.ToString();
                }
                return p;
            };
            job.JobFinalize = p =>
            {
                WelralinDebug.Instance.WriteLine("Merge is almost completed.");
                p = p.AlmostComplete();
                if (!progress_callback(p)) throw new JobCancelledException(p);
                // Deletion runs on background workers so the caller is not blocked. Each worker
                // retries its locked files once after 30 seconds.
                if (deleteFiles)
                {
                    var bw_ap = new BackgroundWorker();
                    bw_ap.DoWork += PdfRemover_DoWork;
                    bw_ap.RunWorkerAsync((from a in attachments select a.DownloadedName).ToList());
                    if (lockedFiles.Count > 0)
                    {
                        var bw_fl = new BackgroundWorker();
                        bw_fl.DoWork += PdfRemover_DoWork;
                        bw_fl.RunWorkerAsync(lockedFiles.ToList());
                    }
                }
                // lockedFiles was copied with ToList before being cleared, so the worker keeps its
                // own list.
                lockedFiles.Clear();
                lockedFiles = null;
                WelralinDebug.Instance.WriteLine("Analyzing information regarding checked-in documents...");
                int new_checked_in = DataSource.Raw.Cast<Notice>().Count(n => n.SentToPrinter);
                WelralinDebug.Instance.WriteLine($"Checked-in documents: was {old_checked_in}, now {new_checked_in}, datasource documents: {this.DataSource.Count()}", WELRALINTraceStatus.Info);
                // Example with 5 records: 3 sent before the run and 5 after marks the head
                // complete. 5 before and 5 after does nothing. 4 after means the merge is not
                // complete.
                if (new_checked_in == this.DataSource.Count())
                {
                    if (old_checked_in < new_checked_in)
                    {
                        WelralinDebug.Instance.WriteLine("Merge is completed. Finalizing merge...");
                        WelralinDebug.Instance.WriteLine("Merge is completed.");
                        Documents.SetHeadComplete();
                    }
                    else
                        WelralinDebug.Instance.WriteLine("Merge was completed long ago. No need to finalized merge.");
                }
                else
                    WelralinDebug.Instance.WriteLine("Merge is not completed. No need to finalized merge.");

                WelralinDebug.Instance.WriteLine("Generate & print is completed.");

                return p.Complete();
            };
            // CoreFail turns an escaping exception into a failed progress. IterateDataSource then
            // rethrows the exception, and the catch below only logs it.
            job.CoreFail = (ex, p) => p.Fail(ex);
            try
            {
                this.IterateDataSource(job, p => progress_callback(p.AssertCast<PrintProgress>()));
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"Generate & print has failed. Reason: {ex}");
            }

            return this;
        }

        /// <summary>
        /// Generates the merged documents and uploads them.
        /// </summary>
        /// <param name="progress_callback">Progress callback which can cancel the job by returning <c>false</c>.</param>
        /// <returns>Updated merge holder.</returns>
        public IMerge Generate(Func<PrintProgress, bool> progress_callback)
        {
            // Same job shape as PrintObsolete without printing or attachments: export, upload,
            // always delete the PDF in finally, and flag SentToPrinter. GenerateDocument is called
            // with no name, so files are named by position.
            var job = new PrintJob();
            job.JobInit = p =>
            {
                return p;
            };
            job.JobIterate = (i, p) =>
            {
                try
                {
                    var rec = this.DataSource.Records.Nth(i);
                    var obj = rec.Raw.AssertCast<Notice>();
                    WelralinDebug.Instance.WriteLine($"Merging document DOC_CLASS: {obj.DocClass} DOC_NO: {obj.DocNo} DOC_SHEET: {obj.DocSheet} DOC_REV: {obj.DocRev}");
                    p = p.NextDocument(obj.ReceiverName);
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                    p = p.NextStatus();
                    JaltaRix.Events.Instance.InvokeOnPreviewWelvoroReports(true);
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                    FileInfo fi = this.GenerateDocument(i);
                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                    try
                    {
                        Documents.Upload(obj, fi);
                        p = p.NextStatus();
                        if (!progress_callback(p)) throw new JobCancelledException(p);
                    }
                    finally
                    {
                        fi.Delete();
                    }
                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                    obj.SentToPrinter = true;
                    PropertyInfo prop = typeof(Notice).GetProperty("SentToPrinter");
                    rec.Fields[prop] = true.ToInvariantString();
                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                }
                catch (JobCancelledException ex)
                {
                    WelralinDebug.Instance.WriteLine("Cancelled. Reason: " + ex.ToString(), WELRALINTraceStatus.Error);
                    return p;
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("Failed. Reason: " + ex.ToString());
                    p = p.FailDocument();
                }
                return p;
            };
            job.JobFinalize = p =>
            {
                p = p.AlmostComplete();
                // The callback result is ignored here, so a cancel at this point has no effect.
                progress_callback(p);
                return p.Complete();
            };
            job.CoreFail = (ex, p) => p.Fail(ex);

            try
            {
                this.IterateDataSource(job, p => progress_callback(p.AssertCast<PrintProgress>()));
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"Generate has failed. Reason: {ex}");
            }

            return this;
        }

        /// <summary>
        /// Argument for PdfPrinter_DoWork. Receiver is set only for the notice document in Print,
        /// which makes the printer step mark that notice's lines as sent; attachments pass null.
        /// </summary>
        private struct WelralinPrintInfo
        {
            public Notice Receiver;
            public FileInfo Fi;
            public string Printer;
        }

        /// <summary>
        /// Prints documents already stored for each notice, without touching the Word merge or the
        /// navigator. Each notice's file is downloaded to the temp folder and printed on a
        /// background worker; its ToBePrinted attachments are then downloaded and printed the same
        /// way. A cancel from the callback leaves this method as JobCancelledException, while other
        /// errors mark only that notice failed.
        /// </summary>
        public IMerge Print(string printer, List<Notice> notices, List<WelvoroAttachment> attachments, Func<PrintProgress, bool> progress_callback)
        {
            // Progress is built here directly for notices.Count documents, since this method does
            // not go through IterateDataSource.
            PrintProgress p = new PrintProgress(notices.Count);
            // iAttach runs across all notices, so attachment temp names stay distinct for the
            // whole call. Example: two notices with one attachment named x each give
            // _WelralinAttach_1_x and _WelralinAttach_2_x.
            int iAttach = 0;
            for (int i = 0; i < notices.Count; i++)
                {
                    try
                    {
                        var obj = notices[i];
                        p = p.NextDocument(obj.ReceiverName);
                        if (!progress_callback(p)) throw new JobCancelledException(p);
                        p = p.NextStatus();
                        if (!progress_callback(p)) throw new JobCancelledException(p);
                        var fi = DownloadDocument(i, obj);
                        p = p.NextStatus();
                        if (!progress_callback(p)) throw new JobCancelledException(p);
                        try
                        {
                            // If the download produced no file, nothing is printed and
                            // SentToPrinter is still set below. The worker runs asynchronously, so
                            // the status steps move on before printing finishes.
                            if (fi.Exists)
                            {
                                var bwSlipPrint = new BackgroundWorker();
                                bwSlipPrint.DoWork += PdfPrinter_DoWork;
                                bwSlipPrint.RunWorkerAsync(new WelralinPrintInfo { Fi = fi, Printer = printer, Receiver = obj });
                            }
                        }
                        catch (Exception ex)
                        {
                            WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                        }

                        p = p.NextStatus();
                        if (!progress_callback(p)) throw new JobCancelledException(p);
                        DataAccess da = new DataAccess();
                        foreach (var attach in attachments)
                        {
                            if (attach.ToBePrinted)
                            {
                                string sfilename;
                                WelralinDocumentInfo ai = new WelralinDocumentInfo { Class = attach.DocClass, No = attach.DocNumber, Sheet = attach.DocSheet, Rev = attach.DocRevision, Type = "ORIGINAL" };
                                byte[] data;
                                // Attachment data is downloaded again for every notice. When the
                                // ORIGINAL lookup returns false, nothing is printed, but the
                                // attachment is still recorded as sent for this notice.
                                if (da.GetFileNameAndData(attach.DocClass, attach.DocNumber, attach.DocSheet, attach.DocRevision, out data, out sfilename, "ORIGINAL"))
                                {
                                    if (data == null)
                                        da.GetFileNameAndData(attach.DocClass, attach.DocNumber, attach.DocSheet, attach.DocRevision, out data, out sfilename, "VIEW");
                                    // Path.GetFileName drops any directory part of the stored name
                                    // before the counter prefix is added.
                                    sfilename = Path.Combine(Path.GetTempPath(), $"_WelralinAttach_{++iAttach}_{Path.GetFileName(sfilename)}");
                                    File.WriteAllBytes(sfilename, data);
                                    BackgroundWorker bw = new BackgroundWorker();
                                    bw.DoWork += PdfPrinter_DoWork;
                                    bw.RunWorkerAsync(new WelralinPrintInfo { Fi = new FileInfo(sfilename), Printer = printer, Receiver = null });
                                }
                                da.SetAttachmentSentToPrinter(obj.MassComId, attach.DocClass, attach.DocNumber, attach.DocSheet, attach.DocRevision, attach.ToBePrinted);
                            }
                        }

                        p = p.NextStatus();
                        if (!progress_callback(p)) throw new JobCancelledException(p);
                        obj.SentToPrinter = true;
                        p = p.NextStatus();
                        if (!progress_callback(p)) throw new JobCancelledException(p);
                    }
                    catch (JobCancelledException ex)
                    {
                        WelralinDebug.Instance.WriteLine("Cancelled. Reason: " + ex, WELRALINTraceStatus.Error);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                        p = p.FailDocument();
                    }
                }

            p = p.AlmostComplete();
            if (!progress_callback(p)) throw new JobCancelledException(p);
            p = p.Complete();
            progress_callback(p);

            return this;
        }

        /// <summary>
        /// Exports the document, showing the record at the navigator, as a PDF/A-1 file in the
        /// check-out folder. The assertion requires that the caller has put the navigator on
        /// zbIndex first. Any existing file of the same name is deleted, so the returned FileInfo
        /// refers to this export.
        /// </summary>
        private FileInfo GenerateDocument(int zbIndex, string fileName = null)
        {
            AssertionHelper.AssertTrue(Navigator.Current == zbIndex);

            // Example: index 0 with no name gives welralin_merge_1.pdf, and the name "A-1-2-3"
            // gives welralin_merge_A-1-2-3.pdf.
            string filename = String.IsNullOrEmpty(fileName) ?
                Path.Combine(Welralin.Fnd.Library.WelralinRegistry.IFSCheckOutFolder(false), $"welralin_merge_{zbIndex + 1}.pdf") :
                Path.Combine(Welralin.Fnd.Library.WelralinRegistry.IFSCheckOutFolder(false), $"welralin_merge_{fileName}.pdf");
            if (File.Exists(filename))
                File.Delete(filename);

            // Type.Missing is passed by ref because the interop signature requires a ref argument
            // for FixedFormatExtClassPtr.
            Object missing = Type.Missing;
            ad.ExportAsFixedFormat(OutputFileName: filename,
                ExportFormat: Word.WdExportFormat.wdExportFormatPDF,
                OptimizeFor: Word.WdExportOptimizeFor.wdExportOptimizeForPrint,
                CreateBookmarks: Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                KeepIRM: true, UseISO19005_1: true, FixedFormatExtClassPtr: ref missing);

            return new FileInfo(filename);
        }

        /// <summary>
        /// Fetches the stored file for a notice, falling back to VIEW when ORIGINAL returns no
        /// data, and writes it to the temp folder. Example: zbIndex 0 and stored name a.pdf give
        /// _WelralinMerge_1_a.pdf. When the lookup returns false, the FileInfo points at whatever
        /// name the lookup left; Print checks Exists before printing.
        /// </summary>
        private FileInfo DownloadDocument(int zbIndex, Notice recipient)
        {
            string filename = string.Empty;
            WelralinDocumentInfo ai = new WelralinDocumentInfo { Class = recipient.DocClass, No = recipient.DocNo, Sheet = recipient.DocSheet, Rev = recipient.DocRev };
            byte[] data;
            DataAccess da = new DataAccess();
            if (da.GetFileNameAndData(recipient.DocClass, recipient.DocNo, recipient.DocSheet, recipient.DocRev, out data, out filename, "ORIGINAL"))
            {
                if (data == null)
                    da.GetFileNameAndData(recipient.DocClass, recipient.DocNo, recipient.DocSheet, recipient.DocRev, out data, out filename, "VIEW");
                filename = Path.Combine(Path.GetTempPath(), $"_WelralinMerge_{zbIndex + 1}_{Path.GetFileName(filename)}");
                File.WriteAllBytes(filename, data);
            };

            return new FileInfo(filename);
        }

        #region Funksjoner for utskrifter
        /// <summary>
        /// Runs either on a BackgroundWorker or called directly with a null sender. Every exception
        /// is logged and swallowed, so a printer failure never reaches the caller. After the file
        /// is sent, a non-null Receiver has each of its Properties entries recorded as sent by line
        /// number.
        /// </summary>
        private static void PdfPrinter_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var apInfo = (WelralinPrintInfo)e.Argument;
                WelralinDebug.Instance.WriteLine($"Sending {apInfo.Fi.Name} to printer", WELRALINTraceStatus.Info);
                JaltaRix.WELVORO.Impl.RawPrinterHelper.SendFileToPrinter(apInfo.Printer, apInfo.Fi.FullName, apInfo.Fi.Name);
                if (apInfo.Receiver != null)
                {
                    var da = new DataAccess();
                    apInfo.Receiver.Properties.ForEach(prop => da.SetDocumentSentToPrinter(apInfo.Receiver.MassComId, prop.LineNo));
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"Exception while print file: {ex}");
            }
        }

        /// <summary>
        /// Tries each path once. If any fail, it waits 30 seconds and tries those once more,
        /// logging failures. The argument must be a List&lt;string&gt;, and the sleep blocks only
        /// the worker thread.
        /// </summary>
        private static void PdfRemover_DoWork(object sender, DoWorkEventArgs e)
        {
            List<string> LockedFiles = new List<string>();
            foreach (string file in (List<string>)e.Argument)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                    LockedFiles.Add(file);
                }
            }
            var waiting = LockedFiles.Count > 0;
            if (waiting)
            {
                Thread.Sleep(30000);
                foreach (string file in LockedFiles)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine($"[PdfRemover_DoWork] exception: {ex}");
                    }
                }
            }
        }

        // Method to merge pdf files.
        private static void MergeFiles(string destinationFile, List<string> sourceFiles)
        {
            // Concatenates sourceFiles into destinationFile page by page. The output starts with
            // the page size of the first file's first page and changes size per page. f indexes
            // the current source, and reader and n are replaced when moving to the next file. An
            // empty list fails on sourceFiles[0].
            int f = 0;
            // we create a reader for a certain document
            pdf.PdfReader reader = new pdf.PdfReader(sourceFiles[f]);

            // we retrieve the total number of pages
            int n = reader.NumberOfPages;
            // step 1: creation of a document-object
            using (iTextSharp.text.Document document = new iTextSharp.text.Document(reader.GetPageSizeWithRotation(1)))
            {
                // step 2: we create a writer that listens to the document
                PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(destinationFile, FileMode.Create));

                // step 3: we open the document
                document.Open();
                PdfContentByte cb = writer.DirectContent;
                // step 4: we add content
                while (f < sourceFiles.Count)
                {
                    int i = 0;
                    while (i < n)
                    {
                        // i is incremented first because PdfReader pages are numbered from 1.
                        i++;
                        document.SetPageSize(reader.GetPageSizeWithRotation(i));
                        document.NewPage();
                        //We take the imported page of our PdfReader using the PdfIncludedPage object
                        PdfImportedPage page = writer.GetImportedPage(reader, i);
                        int rotation = reader.GetPageRotation(i);
                        // Pages rotated 90 or 270 degrees are placed with the matrix (0, -1, 1,
                        // 0), shifted by the page height, which turns the imported content a
                        // quarter turn to fit the rotated page size. Other pages use the identity
                        // matrix.
                        if (rotation == 90 || rotation == 270)
                        {
                            cb.AddTemplate(page, 0, -1, 1, 0, 0, reader.GetPageSizeWithRotation(i).Height);
                        }
                        else
                            cb.AddTemplate(page, 1, 0, 0, 1, 0, 0);
                    }
                    f++;
                    if (f < sourceFiles.Count)
                    {
                        reader = new pdf.PdfReader(sourceFiles[f]);
                        // we retrieve the total number of pages
                        n = reader.NumberOfPages;
                    }
                }
                // step 5: we close the document
                document.Close();
            }
        }
        #endregion Funksjoner for utskrifter

        #region Labels
        /// <summary>
        /// Print the merged fields as a label sheet merge.
        /// </summary>
        /// <param name="printer">Document printer to print to.</param>
        /// <returns>Updated merge holder.</returns>
        public IMerge PrintLabels(string printer)
        {
            // Sizes the single table in the document to the record count, prints with preview on,
            // then undoes the table edits. Exceptions are logged, not rethrown, and the navigator
            // is left on the first record with preview on.
            try
            {
                this.IsPreviewingResults = false;
                this.Navigator.GoToFirst();
                int records = 0;

                int last;
                // Counts records by stepping until GoToNext leaves Current unchanged; a single
                // record gives records = 1.
                do
                {
                    records++;
                    last = this.Navigator.Current;
                    this.Navigator.GoToNext();
                }
                while (last != this.Navigator.Current);
                this.Navigator.GoToFirst();

                Word.Table tbl = ((Word._Document)ad).Tables.Cast<Word.Table>().AssertSingle();
                // fields is the merge-field count plus one, the same figure IterateDataSource uses
                // as its stride, and at least one merge field is required. Example: 10 records and
                // 3 merge fields give fields 4 and delta 6, so six copies of the last row are
                // pasted. With 2 records, delta is 2 and two rows are deleted.
                int fields = this.Fields.Native.Cast<Word.MailMergeField>().Count(f => f.Type == Word.WdFieldType.wdFieldMergeField) + 1;
                AssertionHelper.AssertTrue(fields > 1);
                int delta = Math.Abs(records - fields);
                Action undo;
                if (fields <= records)
                {
                    tbl.Rows.Last.Range.Select();
                    tbl.Rows.Last.Range.Copy();
                    1.UpTo(delta).ForEach(_ => tbl.Rows.Last.Range.Paste());
                    // Both branches undo delta + 3 steps in the finally below, so the table edits
                    // are undone even when PrintOutDocument throws.
                    undo = () => this.ad.Undo(delta + 3);
                }
                else
                {
                    1.UpTo(delta).ForEach(_ => tbl.Rows.Last.Delete());
                    undo = () => this.ad.Undo(delta + 3);
                }
                this.IsPreviewingResults = true;

                try
                {
                    this.ad.PrintOutDocument(printer);
                }
                finally
                {
                    undo();
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("PrintLabels exception: " + ex, WELRALINTraceStatus.Error);
            }

            return this;
        }
        #endregion Labels

        /// <summary>
        /// Sends SMS or e-mail for each iteration through IterateDataSource. A SendDocument
        /// exception, such as overlong text or an unsupported method, marks only that document
        /// failed. A cancel propagates so the job's fail hooks run, and any exception escaping the
        /// job is logged and swallowed here.
        /// </summary>
        public IMerge Send(Func<SendProgress, bool> progress_callback)
        {
            var job = new SendJob();

            job.JobInit = p => p;

            job.JobIterate = (i, p) =>
            {
                try
                {
                    var rec = this.DataSource.Records.Nth(i);
                    var obj = rec.Raw.AssertCast<Notice>();

                    p = p.NextDocument(obj.ReceiverName);
                    if (!progress_callback(p)) throw new JobCancelledException(p);

                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);

                    this.SendDocument(i);

                    p = p.NextStatus();
                    if (!progress_callback(p)) throw new JobCancelledException(p);
                }
                catch (JobCancelledException ex)
                {
                    WelralinDebug.Instance.WriteLine("Cancelled. Reason: " + ex, WELRALINTraceStatus.Error);
                    throw;
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                    p = p.FailDocument();
                }
                return p;
            };

            job.JobFinalize = p =>
            {
                p = p.AlmostComplete();
                if (!progress_callback(p)) throw new JobCancelledException(p);
                p = p.Complete();
                return p;
            };

            job.CoreFail = (ex, p) => p.Fail(ex);

            try
            {
                this.IterateDataSource(job, p => progress_callback(p.AssertCast<SendProgress>()));
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
            }

            return this;
        }

        /// <summary>
        /// Sends for the record at zbIndex using the content controls as currently rendered.
        /// Records with no method, method None in any case, or not yet SentToPrinter are skipped
        /// silently. A missing control or empty address is logged and skipped, while overlong text
        /// throws. Example: an SMS one character over MaxSmsLength throws, and Send marks that
        /// document failed.
        /// </summary>
        private void SendDocument(int zbIndex)
        {
            var obj = this.DataSource.Records.Nth(zbIndex).Raw.AssertCast<Notice>();
            ((Word._Document)this.ad).Fields.Cast<Word.Field>().ForEach(f => f.ShowCodes = false);
            var method = obj.CommunicationMethod;
            if (string.IsNullOrEmpty(method) || string.Compare(method, "None", true) == 0 || !obj.SentToPrinter)
                return;

            if (string.Compare(method, "SMS", true) == 0)
            {
                var ccs = ((Word._Document)this.ad).ContentControls.Cast<Word.ContentControl>().ToReadOnly();
                var smsMelding = ccs.SingleOrDefault(cc => String.Compare(cc.Title, "SMS melding", true) == 0);
                if (smsMelding == null)
                {
                    WelralinDebug.Instance.WriteLine($"Cannot send SMS for notice \"{MergeMetadataRegistry.MergeId(obj)}\": there's no \"SMS melding\" content control within the document", WELRALINTraceStatus.Warn);
                    return;
                }
                if (string.IsNullOrEmpty(obj.MobileNumber))
                {
                    WelralinDebug.Instance.WriteLine($"Cannot send SMS for notice \"{MergeMetadataRegistry.MergeId(obj)}\": mobile number is empty", WELRALINTraceStatus.Warn);
                    return;
                }
                var text = smsMelding.Range.Text;
                if (text.Length > Communication.MaxSmsLength)
                    throw new Exception($"Cannot send SMS for notice \"{MergeMetadataRegistry.MergeId(obj)}\": sms text \"{text}\" exceeds length limit (expected {Communication.MaxSmsLength} chars, actually found {text.Length} chars)");
                Communication.SendSms(obj, text);
                return;
            }

            if (string.Compare(method, "Email", true) == 0)
            {
                var ccs = ((Word._Document)this.ad).ContentControls.Cast<Word.ContentControl>().ToReadOnly();
                var epostTittel = ccs.SingleOrDefault(cc => String.Compare(cc.Title, "E post tittel", true) == 0);
                var epostMelding = ccs.SingleOrDefault(cc => String.Compare(cc.Title, "E post melding", true) == 0);
                if (epostTittel == null || epostMelding == null)
                {
                    WelralinDebug.Instance.WriteLine($"Cannot send email for notice \"{MergeMetadataRegistry.MergeId(obj)}\": either \"E post tittel\" or \"E post melding\" content control is missing within the document", WELRALINTraceStatus.Warn);
                    return;
                }
                if (string.IsNullOrEmpty(obj.Email))
                {
                    WelralinDebug.Instance.WriteLine($"Cannot send email for notice \"{MergeMetadataRegistry.MergeId(obj)}\": e-mail address is empty", WELRALINTraceStatus.Warn);
                    return;
                }
                var subject = epostTittel.Range.Text;
                if (subject.Length > Communication.MaxSubjectLength)
                    throw new Exception($"Cannot send e-mail for notice \"{MergeMetadataRegistry.MergeId(obj)}\": e-mail subject \"{subject}\" exceeds length limit (expected {Communication.MaxSubjectLength} chars, actually found {subject.Length} chars)");
                var text = epostMelding.Range.Text;
                if (text.Length > Communication.MaxEmailLength)
                    throw new Exception($"Cannot send e-mail for notice \"{MergeMetadataRegistry.MergeId(obj)}\": e-mail text \"{text}\" exceeds length limit (expected {Communication.MaxEmailLength} chars, actually found {text.Length} chars)");
                // The subject is read again from the title control; it is the same text that was
                // length-checked just above.
                Communication.SendEmail(obj, epostTittel.Range.Text, text);
                return;
            }

            // Any method other than the handled values throws here, which Send records as a failed
            // document.
            throw new NotSupportedException($"Unsupported communication method \"{obj.CommunicationMethod}\"");
        }

        #region Events
        /// <summary>
        /// Each Fire method does nothing when no handler is attached.
        /// </summary>
        public event BeforeMergeEventHandler BeforeMerge;
        private void FireBeforeMerge(Word.Document doc, IEventControl ctrl)
        {
            if (BeforeMerge != null)
                BeforeMerge(doc, ctrl);
        }

        public event BeforeRecordMergeEventHandler BeforeRecordMerge;
        private void FireBeforeRecordMerge(int zbIndex, Word.Document doc, IEventControl ctrl)
        {
            if (BeforeRecordMerge != null)
                BeforeRecordMerge(zbIndex, doc, ctrl);
        }

        public event AfterRecordMergeEventHandler AfterRecordMerge;
        private void FireAfterRecordMerge(int zbIndex, Word.Document doc)
        {
            if (AfterRecordMerge != null)
                AfterRecordMerge(zbIndex, doc);
        }

        public event AfterMergeEventHandler AfterMerge;
        private void FireAfterMerge(Word.Document doc, Word.Document result)
        {
            if (AfterMerge != null)
                AfterMerge(doc, result);
        }

        /// <summary>
        /// Word raises these Application events for any document, so each handler acts only when
        /// MergeApi.ActiveMerge maps the document to this instance. If the handlers leave
        /// IsCancelled true, cancel is set and Word stops the merge.
        /// </summary>
        private void Application_MailMergeBeforeMerge(Word.Document doc, int startRecord, int endRecord, ref bool cancel)
        {
            if (MergeApi.ActiveMerge(doc) == this)
            {
                var ctrl = new EventControl();
                FireBeforeMerge(doc, ctrl);
                cancel = ctrl.IsCancelled;
            }
        }

        private void Application_MailMergeBeforeRecordMerge(Word.Document doc, ref bool cancel)
        {
            if (MergeApi.ActiveMerge(doc) == this)
            {
                var ctrl = new EventControl();
                // Word's ActiveRecord is cast to int and passed on as the record index.
                FireBeforeRecordMerge((int)this.mm.DataSource.ActiveRecord, doc, ctrl);
                cancel = ctrl.IsCancelled;
            }
        }

        private void Application_MailMergeAfterRecordMerge(Word.Document doc)
        {
            if (MergeApi.ActiveMerge(doc) == this)
                FireAfterRecordMerge((int)this.mm.DataSource.ActiveRecord, doc);
        }

        private void Application_MailMergeAfterMerge(Word.Document doc, Word.Document result)
        {
            if (MergeApi.ActiveMerge(doc) == this)
                FireAfterMerge(doc, result);
        }
        #endregion Events

        #region IsPreviewingResults
        /// <summary>
        /// Mirror of Word's ViewMailMergeFieldCodes state, updated by the setter and by
        /// CheckIsPreviewingResultsChanged.
        /// </summary>
        private bool _isPreviewingResults = false;

        public bool IsPreviewingResults
        {
            get
            {
                return _isPreviewingResults;
            }
            set
            {
                #region If we need to change mail merge state...
                {
                    // Only the values 0 and -1 are accepted; any other state throws the exception
                    // from AssertionHelper.Fail. The code maps true to 0 and false to -1, and
                    // writes to Word only when the mapped state differs from the requested value.
                    int mailMergeState = this.mm.ViewMailMergeFieldCodes; // three possible values: wdToggle, wdFieldCodes, wdFieldResults
                    const int wdFieldCodes = 0, wdFieldResults = -1;
                    bool mailMergeFieldsShowCodes = mailMergeState == wdFieldResults ? false : mailMergeState == wdFieldCodes ? true : throw AssertionHelper.Fail();
                    if (mailMergeFieldsShowCodes != value)
                        this.mm.ViewMailMergeFieldCodes = value ? wdFieldCodes : wdFieldResults;
                }
                #endregion If we need to change mail merge state...

                #region If we need to change this member...
                // The event fires only when the stored flag actually changes, and after it is
                // updated, so handlers see the new value. Word's state is synced above even when
                // the stored flag already matches.
                if (_isPreviewingResults != value)
                {
                    bool was = _isPreviewingResults;
                    bool now = value;
                    _isPreviewingResults = value;
                    FireIsPreviewingResultsChanged(was, now);
                }
                #endregion If we need to change this member...
            }
        }

        /// <summary>
        /// Prior to this event handler invocation, <see cref="IsPreviewingResults"/> has already been updated.
        /// </summary>
        public event IsPreviewingResultsChangedHandler IsPreviewingResultsChanged;
        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave it null.
        /// </summary>
        private void FireIsPreviewingResultsChanged(bool old, bool @new)
        {
            var handler = this.IsPreviewingResultsChanged;
            if (handler != null)
                handler(old, @new);
        }

        /// <summary>
        /// Instead of trapping a single SelectionChange event, corresponding to the user pressing a button, this
        /// method is called in response to a WindowSelectionChange event, which is sometimes followed by several
        /// SelectionChange events.
        /// </summary>
        /// <remarks>
        /// Mail merge can be performed either on the main document (render mode), or on its copy (edit mode). Render
        /// mode is used to print out the results while edit mode is mostly used to prepare merge fields within the
        /// document, i.e. to move postal code from position A to position B, or to change fonts. However, it is not
        /// reasonable to expect the user to keep track on whether the document currently in edit or in formatting mode,
        /// which is why we implement a simple method to get current toggle state.
        /// </remarks>
        private void CheckIsPreviewingResultsChanged(Word.Selection sel)
        {
            // Reads Word's state with the same 0/-1 mapping as the setter and assigns it, so
            // IsPreviewingResultsChanged is raised only when Word's view no longer matches the
            // stored flag. Documents that are not merge documents are ignored.
            if (MergeApi.ActiveMerge(ad) == this)
            {
                if (this.mm.MainDocumentType != Word.WdMailMergeMainDocType.wdNotAMergeDocument)
                {
                    const int wdFieldCodes = 0, wdFieldResults = -1;
                    int state = this.mm.ViewMailMergeFieldCodes;
                    bool show = state == wdFieldResults ? false : state == wdFieldCodes ? true : throw AssertionHelper.Fail();
                    IsPreviewingResults = show;
                }
            }
        }
        #endregion IsPreviewingResults

        #region Iteration mechanism
        /// <summary>
        /// Overload without a callback; the other overload substitutes one that always continues.
        /// </summary>
        private void IterateDataSource(Job job)
        {
            this.IterateDataSource(job, null);
        }

        /// <summary>
        /// Invokes merge iterator via main job and its auxilary jobs (nested or otherwise); if any job or
        /// its auxilary job throws an exception, no auxilary jobs will be invoked.
        /// </summary>
        /// <param name="job">Main merge job.</param>
        /// <param name="progress_callback">Progress callback which can cancel the job by returning <c>false</c>.</param>
        private void IterateDataSource(Job job, Func<Progress, bool> progress_callback)
        {
            // Calls the job hooks in this order: CoreInit, JobInit, JobIterate per iteration,
            // JobComplete or JobFail, JobFinalize, CoreComplete or CoreFail, then CoreFinalize.
            // The callback sees the progress after each hook. A false callback inside the inner
            // try still runs JobFinalize and CoreFinalize but skips CoreComplete, and a false
            // right after CoreInit runs no other hook.
            job.AssertNotNull();
            progress_callback = progress_callback ?? (p => true);
            // Position, preview flag and each field's ShowCodes are saved first. The outer finally
            // restores them and saves the document, with each step wrapped so one failing restore
            // does not stop the rest.
            var savedPosition = this.Navigator.Current;
            var savedIsPreviewingResults = this.IsPreviewingResults;
            var savedShowCodes = ((Word._Document)this.ad).Fields.Cast<Word.Field>().ToDictionary(f => f, f => f.ShowCodes);
            try
            {
                // Iterations step by stride records, where stride is the merge-field count plus
                // one. Example: 7 selected records and 3 merge fields give stride 4 and ceil(7/4)
                // = 2 iterations. JobIterate runs at the first record and, after four GoToNext
                // calls, at the fifth. With zero selected records the loop body never runs.
                var total_records = this.DataSource.SelectedRecords.Count();
                int fields = this.Fields.Native.Cast<Word.MailMergeField>().Count(f => f.Type == Word.WdFieldType.wdFieldMergeField) + 1;
                int stride = fields;
                var iterations = (int)(Math.Ceiling((1.0 * total_records) / fields));
                ((Word._Document)this.ad).Fields.Cast<Word.Field>().ForEach(f => f.ShowCodes = false);
                // Field codes are hidden and preview is turned on so exported and sent content
                // shows merged values for the navigator's record.
                this.IsPreviewingResults = true;
                this.Navigator.GoToFirst();

                Progress p = job.CoreInit(iterations);
                if (!progress_callback(p)) return;
                try
                {
                    try
                    {
                        try
                        {
                            p = job.JobInit(p);
                            if (!progress_callback(p)) return;
                            for (int i = 0; i < total_records; i += stride)
                            {
                                // The navigator is moved between iterations rather than indexed,
                                // so JobIterate receives Navigator.Current, the record actually
                                // displayed.
                                if (i != 0)
                                    stride.TimesDo(() => this.Navigator.GoToNext());
                                p = job.JobIterate(this.Navigator.Current, p);
                                if (!progress_callback(p)) return;
                            }
                            p = job.JobComplete(p);
                            progress_callback(p);
                        }
                        catch (Exception ex)
                        {
                            p = job.JobFail(ex, p);
                            progress_callback(p);
                            // Rethrowing after JobFail sends the exception through JobFinalize and
                            // then on to CoreFail.
                            throw;
                        }
                    }
                    finally
                    {
                        p = job.JobFinalize(p);
                        progress_callback(p);
                    }
                    p = job.CoreComplete(p);
                    progress_callback(p);
                }
                catch (Exception ex)
                {
                    p = job.CoreFail(ex, p);
                    progress_callback(p);
                    throw;
                }
                finally
                {
                    p = job.CoreFinalize(p);
                    progress_callback(p);
                }
            }
            finally
            {
                SafetyTools.SafeDo(() => savedShowCodes.ForEach(kvp => kvp.Key.ShowCodes = kvp.Value));
                SafetyTools.SafeDo(() => this.IsPreviewingResults = savedIsPreviewingResults);
                SafetyTools.SafeDo(() => this.Navigator.GoToIndex(savedPosition));
                // Saving comes last so the restored field display, preview and position are
                // written with the document.
                SafetyTools.SafeDo(() => ((Word._Document)this.ad).Save());
            }
        }
        #endregion Iteration mechanism

        #region Locale support
        /// <summary>
        /// Starts at the current UI culture, and the constructor's assignment compares against this
        /// value.
        /// </summary>
        private System.Globalization.CultureInfo _locale = System.Globalization.CultureInfo.CurrentUICulture;
        public System.Globalization.CultureInfo Locale
        {
            get => _locale;
            // The new culture is stored only after preview is turned off and the fields and data
            // source are relocalized. If any step throws, the old locale stays and the exception
            // is rethrown after logging.
            set
            {
                var oldLocale = _locale;
                var newLocale = value.AssertNotNull();
                if (oldLocale != newLocale)
                {
                    WelralinDebug.Instance.WriteLine($"Changing locale from \"{oldLocale}\" to \"{newLocale}\"...", WELRALINTraceStatus.Info);
                    try
                    {
                        this.IsPreviewingResults = false;
                        LocalizeSimpleMergeFields();
                        LocalizeTableMergeFields();
                        LocalizeDataSource();
                        _locale = newLocale;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites each MERGEFIELD code to the property's display name with spaces turned into
        /// underscores. A name is resolved first by MergeFieldName, then as a display name in
        /// exactly one supported language, with UNKNOWN and INTERNATIONAL excluded. Example: a
        /// display name with spaces, written with underscores in one language, is found and
        /// rewritten to what MergeDisplayName() returns now. Names that resolve to nothing are left
        /// unchanged.
        /// </summary>
        private void LocalizeSimpleMergeFields()
        {
            var langs = ((WELRALINLanguage[])Enum.GetValues(typeof(WELRALINLanguage))).Except(new[] { WELRALINLanguage.UNKNOWN, WELRALINLanguage.INTERNATIONAL }).ToReadOnly();
            var locales = langs.Select(welralin_lang => System.Globalization.CultureInfo.GetCultureInfo(WelralinLanguage.GetCulture(welralin_lang))).ToReadOnly();

            this.mm.Fields.Cast<Word.MailMergeField>().ForEach(mmf =>
            {
                var old = mmf.Code.Text;
                // Codes whose extracted name comes back null are skipped. The name is unquoted so
                // that quoted field names compare equal to schema names.
                var field_name = StringHelper.Unquote(RegexHelper.Extract(old, @"^(\s)*MERGEFIELD\s*(?<name>.*?)\s*$"));
                if (field_name != null)
                {
                    // A property counts only if its underscored display name matches in exactly
                    // one of the languages; the lookup runs AssertSingleOrDefault over the schema.
                    Func<string, PropertyInfo> try_unlocalize = actual_text => this.DataSource.Schema.AssertSingleOrDefault(p => locales.Count(locale => p.MergeDisplayName(locale).Replace(" ", "_") == actual_text) == 1);
                    var actual = this.DataSource.Schema.AssertSingleOrDefault(p => p.MergeFieldName() == field_name);
                    actual = actual ?? try_unlocalize(field_name);
                    if (actual != null)
                    {
                        // The surrounding spaces keep the code in the form the regex above parses,
                        // so a later run maps the name again.
                        var @new = $" MERGEFIELD {actual.MergeDisplayName().Replace(" ", "_")} ";
                        mmf.Code.Text = @new;
                    }
                }
            });

            // Updating all fields makes the rewritten codes show their new results.
            this.ad.Fields.Update();
        }

        /// <summary>
        /// Replaces each table inside a bookmark named mf_&lt;property&gt;_tbl_&lt;anything&gt;
        /// with one merge field for that property, when the property's element type has a merge
        /// schema. Example: bookmark mf_Lines_tbl_1 looks up the schema property whose
        /// MergeFieldName is Lines. The table is selected before deletion because the field is
        /// inserted at the selection left where the table stood.
        /// </summary>
        private void LocalizeTableMergeFields()
        {
            var schema = this.DataSource.Schema;
            foreach (Word.Bookmark bookmark in this.ad.Bookmarks)
            {
                var s_tbl_prop = RegexHelper.Extract(bookmark.Name, @"^mf_(?<tbl_prop>.*)_tbl_.*$");
                if (s_tbl_prop != null)
                {
                    var field = schema.SingleOrDefault2(p => p.MergeFieldName() == s_tbl_prop);
                    if (field != null && field.PropertyType.GetEnumerableElement().MergeSchema() != null)
                    {
                        var table = bookmark.Range.Tables.Cast<Word.Table>().SingleOrDefault2();
                        if (table != null)
                        {
                            table.Select();
                            table.Delete();
                            var rng = app.Selection.Range;
                            mm.Fields.Add(rng, field.MergeDisplayName().Replace(" ", "_"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigning Raw its own value goes through the property's setter again; a null Raw is left
        /// as it is.
        /// </summary>
        private void LocalizeDataSource()
        {
            if (this.DataSource.Raw != null)
            {
                this.DataSource.Raw = this.DataSource.Raw;
            }
        }
        #endregion
    }
}
