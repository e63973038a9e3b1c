/*
 * View model for a dialog that counts stored email documents for one object reference and starts a
 * background folder sync. Its bindable properties raise change notifications only when the new
 * value differs from the old one. Three lazily created commands drive the dialog. Count builds and
 * runs a SQL query from the current date and filter choices. Sync asks for confirmation and then
 * runs the background worker. Cancel either stops that worker or closes the dialog. Helpers fetch
 * document bytes, write them to disk under a name that is not already taken, and resolve an
 * Outlook folder from a backslash-separated path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using JaltaRix;
using WelveVia.Library.FindDocumentService;

namespace Selrador.OfficeAutomationCore.GUI
{
	internal partial class SyncFolderViewModel : ViewModelBase
	{

		/// <summary>
		/// Localized texts are read from resources once, when the view model is constructed.
		/// </summary>
		private readonly string processCancel = Properties.Resources.textProcessCancel;
		private readonly string processComplete = Properties.Resources.textDownloadComplete;
		private readonly string processUpdate = Properties.Resources.textOutlookUpdate;
		private readonly string processDownloading = Properties.Resources.textDownloading;
		private readonly string processCombinationCount = Properties.Resources.textCombinationCount;
		private readonly string processCombinationCountNoFormat = Properties.Resources.textCombinationCountNoFormat;
		private readonly string btnClose = Properties.Resources.textClose;
		private readonly string btnCancel = Properties.Resources.textCancel;
		private readonly string fileNotMailitem = Properties.Resources.textFileNotMailitem;

		/// <summary>
		/// One worker serves the dialog, and its DoWork handler is attached in the constructor.
		/// </summary>
		private BackgroundWorker worker = new BackgroundWorker();


		public string FolderName;
		public string ObjectName;
		public string DocClass;
		public string DocFormat;
		private string _downloadText;
		private string _btnStatus;
		private string _errorText;
		private double _progress;
		private string _progressVisible;
		private string _syncAllowed;
		private string _countAllowed;
		private DateTime _datePicked = DateTime.Today;
		private bool _ignoreCandF;

		FindDocumentService _documentService = new FindDocumentService();
		   
		public string LimitNumber { get; set; }
		/// <summary>
		/// Each setter below skips the notification when the value is unchanged, so a repeated
		/// assignment does not refresh bindings.
		/// </summary>
		public string DownloadText
		{
			get { return _downloadText; }
			set
			{
				if (_downloadText != value)
				{
					_downloadText = value;
					RaisePropertyChanged(() => DownloadText);
				}
			}
		}

		public string BtnStatus
		{
			get { return _btnStatus; }
			set
			{
				if (_btnStatus != value)
				{
					_btnStatus = value;
					RaisePropertyChanged(() => BtnStatus);
				}
			}
		}

		public string ErrorText
		{
			get { return _errorText; }
			set
			{
				if (_errorText != value)
				{
					_errorText = value;
					RaisePropertyChanged(() => ErrorText);
				}
			}
		}

		public double Progress
		{
			get { return _progress; }
			set
			{
				if (_progress != value)
				{
					_progress = value;
					RaisePropertyChanged(() => Progress);
				}
			}
		}

		public string ProgressVisible
		{
			get { return _progressVisible; }
			set
			{
				if (_progressVisible != value)
				{
					_progressVisible = value;
					RaisePropertyChanged(() => ProgressVisible);
				}
			}
		}

		public string SyncAllowed
		{
			get { return _syncAllowed; }
			set
			{
				if (_syncAllowed != value)
				{
					_syncAllowed = value;
					RaisePropertyChanged(() => SyncAllowed);
				}
			}
		}

		public string CountAllowed
		{
			get { return _countAllowed; }
			set
			{
				if (_countAllowed != value)
				{
					_countAllowed = value;
					RaisePropertyChanged(() => CountAllowed);
				}
			}
		}

		public DateTime DatePicked
		{
			get { return _datePicked; }
			set
			{
				if (_datePicked != value)
				{
					_datePicked = value;
					RaisePropertyChanged(() => DatePicked);
				}
			}
		}

		public bool IgnoreCandF
		{
			get { return _ignoreCandF; }
			set
			{
				if (_ignoreCandF != value)
				{
					_ignoreCandF = value;
					RaisePropertyChanged(() => IgnoreCandF);
				}
			}
		}

		#region Commands
		private ICommand _folderSyncCommand;
		public ICommand FolderSyncCommand
		{
			// The command is created on first access and then reused for every later binding.
			get { return _folderSyncCommand ?? (_folderSyncCommand = new RelayCommand(FolderSync)); }
		}   

		private ICommand _countCommand;
		public ICommand CountCommand
		{
			get { return _countCommand ?? (_countCommand = new RelayCommand(CountMail)); }
		}

		private ICommand _cancelCommand;
		public ICommand CancelCommand
		{
			get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelSync)); }
		}
		#endregion

		public Action<bool?> CloseAction { get; set; }

		/// <summary>
		/// Defaults are a limit of "25", a start date twelve months before today and the
		/// class/format filter ignored. Visibility and enabled state are bound as strings such as
		/// "Hidden" and "True".
		/// </summary>
		public SyncFolderViewModel(string folderName, string objectName, string docClass, string docFormat)
		{
			IgnoreCandF = true;
            LimitNumber = "25";
			DatePicked = DateTime.Today.AddMonths(-12);

			Progress = 0;
			ProgressVisible = "Hidden";
			SyncAllowed = "True";
			CountAllowed = "True";
			BtnStatus = btnClose;

			FolderName = folderName;
			ObjectName = objectName;
			DocClass = docClass;
			DocFormat = docFormat;

			worker.DoWork += DoWork;
			worker.WorkerReportsProgress = true;
			worker.WorkerSupportsCancellation = true;

		}

		#region ButtonActions----------------------------------------------------

		void FolderSync()
		{
			MessageBoxResult result = OfficeDialog.ShowMessage(Properties.Resources.textSyncQuestion, null, MessageBoxButton.YesNo, null, null, WelralinDialog.MessageBoxIcon.Question, null, true, null);
			// Any answer other than Yes leaves the worker idle.
			if(result != MessageBoxResult.Yes)
			{
				return;
			}
			// RunWorkerAsync throws InvalidOperationException if the worker is already busy.
			worker.RunWorkerAsync();
		}

        private void CountMail()
        {
            DataAccess dbAccess = new DataAccess();
            string owner = Globals.AGlobal._gConnection.AppOwner;
            string dateStr = DatePicked.ToString("yyyy-MM-dd");

            // An empty format becomes a single space so it equals the nvl(FORMAT_SIZE,' ')
            // substitute for a null column. The field itself keeps the space for later calls.
            if (DocFormat == "")
                DocFormat += " ";
            string objectName = EscapeSqlLiteral(ObjectName);
            string docClass = EscapeSqlLiteral(DocClass);
            string docFormat = EscapeSqlLiteral(DocFormat);
            // Only the latest revision of each class/number/sheet is counted, limited to EMAIL or
            // OUTLOOK file types created on or after the picked date.
            string sqlStr = @"SELECT DISTINCT COUNT (*) from " + owner + @".DOC_REFERENCE_OBJECT objectref
                                        JOIN " + owner + @".DOC_ISSUE_REFERENCE docissue
                                            ON objectref.DOC_NO = docissue.DOC_NO
                                        WHERE objectref.KEY_REF = '" + objectName + @"' 
                                            AND docissue.DOC_CLASS = '" + docClass + @"' 
                                            AND nvl(DOCISSUE.FORMAT_SIZE,' ') = '" + docFormat + @"' 
                                            AND (docissue.FILE_TYPE = 'EMAIL'
                                            OR docissue.FILE_TYPE = 'OUTLOOK')
                                            AND docissue.REV_NO = (SELECT MAX(REV_NO) REV_NO from " + owner + @".Doc_Issue docissue2 where docissue2.Doc_Class = docissue.Doc_Class and docissue2.Doc_No = docissue.Doc_No and docissue2.Doc_Sheet = docissue.Doc_Sheet group by docissue2.Doc_Class, docissue2.Doc_No, docissue2.Doc_Sheet)
                                            AND DT_CRE >= Date'" + dateStr + @"'";

            if (IgnoreCandF)
            {
                // Removal works only if this text matches the query's class and format conditions
                // character for character, including whitespace. If the query's layout is edited,
                // the filter silently stays in.
                string removeStr = @"AND docissue.DOC_CLASS = '" + docClass + @"' 
                                            AND nvl(DOCISSUE.FORMAT_SIZE,' ') = '" + docFormat + @"' ";
                sqlStr = sqlStr.Replace(removeStr, "");
            }
            
            DataTable response = dbAccess.RunSqlQuery(sqlStr);
            // Only the first cell of the first row is shown. A null or empty result leaves
            // DownloadText unchanged.
            if(response != null && response.Rows.Count > 0 && IgnoreCandF)
            {
                DownloadText = string.Format(processCombinationCountNoFormat, response.Rows[0][0].ToString());
            }
            else if (response != null && response.Rows.Count > 0)
            {
                DownloadText = string.Format(processCombinationCount, response.Rows[0][0].ToString());
            }
        }

        private static string EscapeSqlLiteral(string value)
        {
            // Quotes are doubled, so a value like O'Neil becomes O''Neil inside the literal. A
            // null value stays null and concatenates as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        void CancelSync()
		{
			// While a sync runs, cancellation is only requested, and the worker has to observe it.
			// Otherwise CloseAction must already be set, or the call throws.
			if (worker.IsBusy)
			{
				worker.CancelAsync();
			}
            else
            {
                CloseAction(true);
            }
		}
		#endregion

		#region LogicalActions----------------------------------------------------
		
		private void WriteFileToDisk(Welralin.Fnd.Base.WelralinDocumentInfo doc)
		{
			DownloadText = processDownloading + doc.No;

            // The fetch may update doc, and its streamed flag is copied back before the path is
            // prepared.
            FileInfo fileInfo = GetDocument(doc);
            doc.DataStreamed = fileInfo.FileStreamed;

            doc.LocalFileName = fileInfo.LocalFileName;
            // The directory and the file name are joined by plain concatenation, so a trailing
            // separator is ensured first.
            if (!doc.LocalPath.EndsWith("\\"))
            {
                doc.LocalPath = doc.LocalPath + "\\";
            }
            if (fileInfo.FileBytes != null)
				{
                    // The existence check uses the write target, LocalPath plus LocalFileName.
                    // For example, A.MSG becomes A(1).MSG, then A(2).MSG, until the name is free.
                    string baseName = System.IO.Path.GetFileNameWithoutExtension(doc.LocalFileName);
                    string extension = System.IO.Path.GetExtension(doc.LocalFileName);
                    int copyNo = 1;
                    while (System.IO.File.Exists(doc.LocalPath + doc.LocalFileName))
                    {
                        // The suffix is always applied to the original base name, so numbers
                        // replace each other rather than stacking.
                        doc.LocalFileName = baseName + "(" + copyNo + ")" + extension;
                        copyNo++;
					}
                    // When no bytes came back, nothing is written, though LocalFileName has
                    // already been updated.
                    System.IO.File.WriteAllBytes(doc.LocalPath + doc.LocalFileName, fileInfo.FileBytes);
				}
		}

        public FileInfo GetDocument(Welralin.Fnd.Base.WelralinDocumentInfo doc)
        {
            byte[] data;
            // doc is passed by reference, so the FileInfo below reflects its name and streamed
            // flag after the call.
            WelveVia.Library.DataAccessSingelton.Instance.GetDocument(ref doc, out data, false);
            return new FileInfo { LocalFileName = doc.LocalFileName, FileBytes = data, FileStreamed = doc.DataStreamed };
        }

		private Microsoft.Office.Interop.Outlook.Folder GetFolder(string folderPath)
		{
			// Each call creates its own Outlook application object.
			Microsoft.Office.Interop.Outlook.Application outlook = new Microsoft.Office.Interop.Outlook.ApplicationClass();
			Microsoft.Office.Interop.Outlook.Folder folder;
			const string cPathDelim = @"\";
			try
			{
				// A path such as \\Mailbox\Inbox\Projects loses its leading backslashes. It splits
				// into Mailbox, Inbox and Projects, and the first part is looked up among the
				// session's top-level folders.
				if(folderPath.StartsWith(@"\\"))
				{
					folderPath = folderPath.Remove(0, 2);
				}
				string[] folders = folderPath.Split(cPathDelim.ToCharArray());
                folder = outlook.Session.Folders[folders[0]] as Microsoft.Office.Interop.Outlook.Folder;
                if (folder != null)
				{
					// Each later segment descends one level. A missing level returns null instead
					// of a partial folder.
					for(int fldCount = 1; fldCount <= folders.GetUpperBound(0); fldCount++)
					{
                        folder = folder.Folders[folders[fldCount]] as Microsoft.Office.Interop.Outlook.Folder;
                        if (folder == null)
						{
							return null;
                        }
					}
				}
				return folder;
			}
			catch
			{
				// Any exception during lookup is reported to the caller as null.
				return null;
			}
		}

		#endregion
		/// <summary>
		/// This nested type is what unqualified FileInfo means in this class; file-system calls are
		/// fully qualified as System.IO.
		/// </summary>
		public class FileInfo
		{
			public string LocalFileName { get; set; }
			public byte[] FileBytes { get; set; }
			public bool FileStreamed { get; set; }
		}
	}
}
