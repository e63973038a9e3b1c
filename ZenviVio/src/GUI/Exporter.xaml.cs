/*
 * WPF window that exports a queued list of documents to files on a background worker. Callers fill
 * the queue with Add_to_list and set the merge class and target directory with Get_Values before
 * the export starts, since the worker reads both. The Export button starts the worker and becomes
 * a Cancel button. The worker exports up to ten documents at once, writes each returned byte array
 * into the directory and removes the matching entry from the displayed list. The window closes
 * itself when the worker finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using WelralinFndWPF.Notifications;
using System.Linq;
using Welralin.Fnd.Logic;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using System.Threading.Tasks;
using JaltaRix;

namespace ZenviVio.GUI
{
    /// <summary>
    /// Interaction logic for Exporter.xaml
    /// </summary>
    public partial class Exporter
    {
        private readonly BackgroundWorker worker = new BackgroundWorker();
        readonly JaltaRix.DataAccess da = new JaltaRix.DataAccess();

        /// <summary>
        /// Both stay empty until Get_Values runs, and every export iteration reads them.
        /// </summary>
        private string Merge_C = "";
        private string directory = "";

        private readonly Notification progressnotification = new Notification("Exporting documents", "Exporting", null);

        /// <summary>
        /// docList drives the export, while docs holds the display strings "merge No Sheet" that
        /// the worker rebuilds to remove exported entries.
        /// </summary>
        List<Document> docList = new List<Document>();
        public ObservableCollection<string> docs = new ObservableCollection<string>();
        List<string> unableToExportList = new List<string>();

        private class Document
        {
            public string DocNo;
            public string DocSheet;
            public string DocRev;
        }

        public Exporter()
        {
            InitializeComponent();
            worker.DoWork += worker_DoWork;
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
            // A second click while a run is active does nothing.
            if (worker.IsBusy) return;
            worker.RunWorkerAsync();
            ExportBtn.Content = "Cancel";
            // Swapping handlers lets the same button cancel the run it just started.
            ExportBtn.Click -= ExportBtn_Click;
            ExportBtn.Click += CancelBtn_Click;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only raises CancellationPending, so exports already in progress finish
            // and only iterations that start afterwards stop.
            worker.CancelAsync();
            MessageBox.Show("Stopping");
            ExportBtn.Content = "Export";
            ExportBtn.Click -= CancelBtn_Click;
            ExportBtn.Click += ExportBtn_Click;
        }

        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ExpStatus.Value = e.ProgressPercentage;
        }


        /// <summary>
        /// Runs once DoWork ends, whether the run completed, was cancelled or caught an exception,
        /// so the window closes after every run.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
           
                ExpStatus.Value = 100;
                progressnotification.Close();
                Close();
        }

        #region PublicFunctions

        public void Get_Values(string mc, string direct)
        {

            Merge_C = mc;
            directory = direct;

        }

        /// <summary>
        /// Rev is kept for the export but left out of the display string, so two revisions of one
        /// sheet show identical entries and each removal takes the first match.
        /// </summary>
        public void Add_to_list(string merge, string No, string Rev, string Sheet)
        {
            var Document_Co = merge + " " + No + " " + Sheet;

            //Add to Observable collection
            docs.Add(Document_Co);

            //Sets the list as the source of the listbox.
            lBox.ItemsSource = docs;

         var document =  new Document
                {
                    DocNo = No,
                    DocSheet = Sheet,
                    DocRev = Rev
                };
            docList.Add(document);
        }

        /// <summary>
        /// The second collect-and-wait pass reclaims objects released by finalizers that ran during
        /// the first pass.
        /// </summary>
        public void Collect_Garbage()
        {
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        #endregion

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                progressnotification.Show(-1);
                progressnotification.Heading = "Start";
                progressnotification.Message = "0 %";
                // Progress is Process_No out of List_No as a whole percentage: for example, the
                // 3rd of 12 documents gives 25.
                var Process_No = 1;
                var List_No = docList.Count();
                var Connection = Globals.AGlobal._gConnection.AppOwner;

                var loadOptions = new ParallelOptions() { MaxDegreeOfParallelism = 10 };

                Parallel.ForEach(docList, loadOptions, document =>
                {
                    if (worker.CancellationPending)
                    {
                        // Setting e.Cancel marks the run as cancelled for RunWorkerCompleted,
                        // while the return only ends this iteration.
                        e.Cancel = true;
                        return;
                    }
                    string fName = string.Empty;
                    byte[] wordDoc;
                    var Merge_C = this.Merge_C;
                    var percentWorkDone = 100 * ((double)Process_No / (double)List_No);
                    var intPercentWorkDone = (int)percentWorkDone;
                    // On success, ExportDocuments supplies the file bytes and a file name through
                    // its out parameters.
                    if (da.ExportDocuments(Merge_C, document.DocNo, document.DocSheet, document.DocRev, out wordDoc, out fName, "ORIGINAL"))
                    {
                        worker.ReportProgress(intPercentWorkDone);

                        fName = Globals.MakeValidFileName(fName);
                        // File.WriteAllBytes replaces any existing file of the same name in the
                        // directory.
                        File.WriteAllBytes(Path.Combine(directory, fName), wordDoc);
                        progressnotification.Heading = ZenviVio.Properties.Resources.Export_Text + " " + fName;
                        progressnotification.Subheading = fName;
                        progressnotification.Message = intPercentWorkDone + "%";

                        // docs is the list box's item source, so it is changed on the UI thread
                        // through the dispatcher.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new System.Action(() =>
                        {
                            docs.Remove(Merge_C + " " + document.DocNo + " " + document.DocSheet);
                        }));
                    }
                    else
                    {
                        // A failed export keeps its entry in the list and reports no progress.
                        progressnotification.Heading = ZenviVio.Properties.Resources.No_Export_Text;
                        progressnotification.Subheading = ZenviVio.Properties.Resources.No_Export_Text;
                        progressnotification.Message = intPercentWorkDone + "%";
                    }


                    Collect_Garbage();

                    WelralinDebug.Instance.ClearItems();
                    Process_No++;
                });
            }
            catch (Exception ev)
            {
                MessageBox.Show(ev.ToString());
            }
        }
    }
}
