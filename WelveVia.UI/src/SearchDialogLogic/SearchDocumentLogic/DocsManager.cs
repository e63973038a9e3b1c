/*
 * Coordinates the search dialog's document actions against FindDocumentService: searching and
 * counting, revisions, check-out, check-in, undoing a check-out, viewing copies and opening
 * documents in the web client. One lazily built instance is shared through Instance, and each
 * action builds a WelralinDocumentInfo from a DocInfo, asks the service for a local file name or
 * content, then works with files in the check-out folder read from the registry. Fetched files are
 * written to disk and handed to OpenDocument, which opens them on a background task. Dialogs are
 * marshalled to the dispatcher captured when the instance is built.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using WelralinFndWPF.Controls;
using WelveVia.Library.Entities;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using WelveVia.Library.FindDocumentService;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.Properties;
using WelveVia.UI.ObjectConnectionsOfDocumentDialog;
using JaltaRix.ApplicationAPI;
using JaltaRix;
using System.Threading.Tasks;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Enums;
using System.IO;
using System.Diagnostics;

namespace WelveVia.UI.SearchDialogLogic.SearchDocumentLogic
{
    public class DocsManager
    {
        /// <summary>
        /// Backing service for every repository call in this class; fixed once the constructor sets
        /// it.
        /// </summary>
        private readonly WelveVia.Library.FindDocumentService.FindDocumentService _documentService;
        /// <summary>
        /// Cache behind ConnectedObjects; null until first read or first set.
        /// </summary>
        private IList<ConnectedObject> _connectedObjects;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Builds the single instance on the first read of Instance, with a new FindDocumentService
        /// and a null IApplicationApi; Lazy's default mode makes that construction thread-safe.
        /// </summary>
        private static readonly Lazy<DocsManager> LazyDocManagerInit = new Lazy<DocsManager>(() => new DocsManager(new WelveVia.Library.FindDocumentService.FindDocumentService(),null));

        public static DocsManager Instance
        {
            get { return LazyDocManagerInit.Value; }
        }

        /// <summary>
        /// Used by OpenDocument to open supported non-VIEW files inside the host application; when
        /// null, files go to the shell opener instead.
        /// </summary>
        private IApplicationApi ApplicationApi { get; set; }
        public string EnvironmentName { get; set; }
        /// <summary>
        /// Snapshot of the service's logged-on flag taken in the constructor; it is not re-read
        /// from the service later, but callers may set it.
        /// </summary>
        public bool  IsLoggedOn { get; set; }
        /// <summary>
        /// Prefix put before the local file name of copies opened for viewing, picked once from the
        /// UI culture: "Copy of " for en-US, "Kopi av " for nb-NO, and "Kopia av " for any other
        /// culture.
        /// </summary>
        private readonly string COPY_OF = CultureInfo.CurrentUICulture.LCID == CultureInfo.GetCultureInfo("en-US").LCID ? "Copy of " : (CultureInfo.CurrentUICulture.LCID == CultureInfo.GetCultureInfo("nb-NO").LCID ? "Kopi av " : "Kopia av ");

        /// <summary>
        /// Konstruktør som tar i mot en referanse til dokument tjenesten
        /// </summary>
        private DocsManager(WelveVia.Library.FindDocumentService.FindDocumentService documentServiceType, IApplicationApi applicationApi)
        {
            _documentService = documentServiceType;
            ApplicationApi = applicationApi;
            IsLoggedOn = _documentService.IsLoggedOn;
            //The singleton is initialized on the UI thread, so the current dispatcher is the UI dispatcher
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Get the connected objects for the user
        /// </summary>
        /// <returns>list with connected objects</returns>
        public IList<ConnectedObject> ConnectedObjects
        {
            get
            {
                // While logged on, the list is fetched anew on every read; when logged off, the
                // first fetched list is reused.
                if (_connectedObjects == null || IsLoggedOn) // <--In order to logged off users to be able to view the search dialog
                {
                    _connectedObjects = GetConnectedObjectsList();
                }
               
                return _connectedObjects;
            }
            set
            {
                // While IsLoggedOn is true, a value set here lasts only until the next read
                // replaces it.
                _connectedObjects = value;
            }
        }
        /// <summary>
        /// //Passes the search criteria to the Documentservice in order to retrieve the document info from the repository.
        /// </summary>
        public IList<DocInfo> LoadDocuments(SearchOptions searchOptions)
        {
            // The search runs first, and EnvironmentName is refreshed afterwards, so it reflects
            // the service state after this call.
            var docInfos = _documentService.LoadDocuments(searchOptions);
            //Secure that the webservice is known..     
            EnvironmentName = _documentService.EnvironmentName;
            return docInfos;
        }
        /// <summary>
        /// Sends the query to DB, and return the number of records 
        /// </summary>
        public int GetSelectRecordsCount(SearchOptions searchOptions)
        {
            // Straight pass-through; counting happens in the service and nothing is cached here.
            return _documentService.GetSelectRecordsCount(searchOptions);
        }
        /// <summary>
        /// Retrieves the revisions for the given document number.
        /// </summary>
        public IList<DocInfoRevision> GetDocumentRevisions(string documentNumber)
        {
            return _documentService.GetDocumentRevisions(documentNumber);
        }
        /// <summary>
        /// Used to check out the document.
        /// </summary>
        public bool CheckOutDocument(DocInfo docInfo)
        {

            // Reads the check-out folder from the registry; an empty value and a folder that does
            // not exist both stop the check-out before the service is contacted.
            var ifsCheckOutFolder = WelralinRegistry.IFSCheckOutFolder(true);

            //Validates folder setting..
            if (string.IsNullOrEmpty(ifsCheckOutFolder))
            {
                ShowInfo(Resources.errorIfsFolderNotSet);
                return false;
            }
            if (!Directory.Exists(ifsCheckOutFolder))
            {
                ShowInfo(Resources.errorIfsFolderNotExists);
                return false;
            }

            // Key fields copied from the search result identify the document to the service;
            // LocalPath is the check-out folder.
            var doc  = new WelralinDocumentInfo
                          {
                              Class = docInfo.Class, 
                              No = docInfo.No,
                              Sheet = docInfo.Sheet,
                              Rev = docInfo.Rev,
                              FileExt = docInfo.FileExtension,
                              LocalPath = ifsCheckOutFolder,
                              Type = docInfo.DocumentType
                          };
            
            // Checkout the file..
            var checkoutResult = _documentService.CheckOut(doc);

            // An empty ErrorMessage means the check-out succeeded; any message sends control to
            // the already-checked-out or error branches below.
            if (string.IsNullOrEmpty(checkoutResult.ErrorMessage))
            {
                // The service's file name and bytes are stored on doc so that the registry key and
                // the file write below use them.
                doc.LocalPath = ifsCheckOutFolder;
                //Sets fileName for the new document
                doc.LocalFileName = checkoutResult.LocalFileName;
                doc.BinaryDataOriginal = checkoutResult.FileBytes;

                // #1.1 Write reg entries..
                var officeDoc = new WelralinDocument(JaltaRix.Globals.ApplicationObject);
                // The registry entry is written from doc before the file reaches disk.
                officeDoc.CreateIfsDocumentRegkey(doc);

                // Save the file to local disk..
                if (doc.BinaryDataOriginal != null)
                {
                    var path = Path.Combine(doc.LocalPath, doc.LocalFileName);
                    // Keeps the full path within 255 characters by dropping characters from the
                    // front of the file name, so the extension survives; e.g. a 270-character path
                    // loses the first 15 characters of the name.
                    if (path.Length > 255)
                    {
                        doc.LocalFileName = doc.LocalFileName.Substring(path.Length - 255);
                        path = Path.Combine(ifsCheckOutFolder, doc.LocalFileName);
                    }

                    // #1 Write the file..
                    
                    try
                    {
                        // File.Create overwrites an existing file of that name; if any step of the
                        // write throws, the service check-out is undone and false is returned.
                        using (var x = File.Create(path))
                        {
                            x.Write(doc.BinaryDataOriginal, 0, doc.BinaryDataOriginal.Length);
                            x.Close();
                        }
                    }
                    catch (Exception )
                    {
                        //Reverting mechanism
                        _documentService.UndoCheckOut(doc);
                        return false;
                    }

                }

                // Also reached when no bytes came back and the write was skipped; opening is
                // queued on a background task, so true means the check-out went through, not that
                // the file is open yet.
                OpenDocument(doc);
                return true;
            }
            
            
                // Already checked out by you.
            if (checkoutResult.IsCheckedOutByYou)
            {
                // #1 We need to compare the last update dates..
                var localFileResult = _documentService.GetLocalFileName(doc);
                // Reached when check-out reported an error but the user already holds the
                // document; the service supplies the local name the checked-out file would have.
                var localFileName = localFileResult.LocalFileName; ;
                doc.LocalFileName = localFileName;
                
               
                // An existing local copy is offered for opening, with the document's last-handled
                // value in the prompt; No returns false.
                if (File.Exists(Path.Combine(doc.LocalPath + @"\", doc.LocalFileName)))
                {
                    var result  = WelralinDialog.ShowMessage(string.Format(Resources.msgOpenTheFile, localFileName, docInfo.LastHandled),
                                                       Resources.titleOAS, MessageBoxButton.YesNo, null,
                                                       default(WelralinDialog.MessageBoxIcon));
                    if (result == MessageBoxResult.Yes)
                    {
                        OpenDocument(doc);
                        return true;
                    }
                    return false;
                }
                // Without a local copy, the user may open the document in the web client instead;
                // Cancel falls through to return false.
                var msgResult  = WelralinDialog.ShowMessage(Resources.msgOpenInIFS, Resources.titleOAS, MessageBoxButton.OKCancel, null,
                                default(WelralinDialog.MessageBoxIcon));
                if (msgResult == MessageBoxResult.OK)
                {
                    // Notice that we have altered the action of the checked out result, instead of just showing a message box
                        // we are opening the document in the web client.. we need to make this method understand that the file have
                        // to be opened, preferably an action should be passed in as a parameter
                   OpenDocInWeb(docInfo);
                   return true;
                }

            }
            else
            {
                ShowError(checkoutResult.ErrorMessage);
                return false;
            }
            // Only reached when the user cancels the web-client prompt.
            return false;
        }
        /// <summary>
        /// Used to cancel the check out done on the document.
        /// </summary>
        public OperationResult UndoCheckOutDocument(DocInfoBase docInfo)
        {
            // Starts as failed so that each early return reports an error unless a later step sets
            // Succeed.
            var result = new OperationResult { Succeed = false };

            if (docInfo == null)
            {
                result.ErrorMessage = Resources.errorDocumentInfoNull;
                return result;
            }

            //Validates folder setting..
            var ifsCheckOutFolder = WelralinRegistry.IFSCheckOutFolder(true);
            // Unlike CheckOutDocument, an empty folder value is not caught separately;
            // Directory.Exists returns false for it, so it is reported as a missing folder.
            if (!Directory.Exists(ifsCheckOutFolder))
            {
                result.ErrorMessage = Resources.errorIfsFolderNotExists;
                return result;
            }

            //Validates the file state..
            if (!docInfo.FileState.Equals("Checked Out"))
            {
                // Anything but the exact, case-sensitive state "Checked Out" ends here, before the
                // service is called.
                result.ErrorMessage = Resources.errorFileNotCheckedOut;
                return result;
            }

            // LocalFileName starts as the search result's file name and is replaced below by the
            // local name the service returns.
            var doc = new WelralinDocumentInfo
                          {
                            Class = docInfo.Class,
                            No = docInfo.No,
                            Sheet = docInfo.Sheet,
                            Rev = docInfo.Rev,
                            FileExt = docInfo.FileExtension,
                            LocalPath = ifsCheckOutFolder,
                            LocalFileName = docInfo.FileName,
                            Type = docInfo.DocumentType
                           };

            //Fetch filename..
            var localFileResult = _documentService.GetLocalFileName(doc);

            // Without a local name from the service, the local path cannot be built, so the undo
            // stops.
            if (string.IsNullOrEmpty(localFileResult.LocalFileName))
            {
                result.ErrorMessage = Resources.errorFetchNameFailed;
                return result;
            }
            doc.LocalFileName = localFileResult.LocalFileName;
            var fileName = ifsCheckOutFolder + "\\" + localFileResult.LocalFileName;

            //Test if file exists
            var fileExitst = File.Exists(fileName);
            
            // A missing local file needs the user's consent; declining returns Succeed true
            // without calling the service, so the check-out stays.
            if (!fileExitst)
            {
                if (!ConfirmUndoCheckOutWithoutFile())
                {
                    result.Succeed = true;
                    return result;
                }
            }
            else
            {
                // #1 Check to see if the file is opened..
                if (IsFileInUse(fileName))
                {
                    // IsFileInUse is only reached when the file exists, because it reports a
                    // missing file as in use.
                    result.ErrorMessage = string.Format(Resources.errorFileInUse, fileName);
                    return result;
                }
            }

            // #2 Cancell checkout..
            result = _documentService.UndoCheckOut(doc);
            
            // #3 Delete the file..
            if (result.Succeed && File.Exists(fileName))
            {
                // The local copy is deleted only after the service confirms the undo; a failed
                // undo leaves it in place.
                File.Delete(fileName);
            }

            // The returned result is the service's own, which replaced the local one, so its
            // Succeed and ErrorMessage are what the caller sees.
            return result;
        }

        /// <summary>
        /// Only Yes confirms undoing a check-out whose local file is gone; any other answer
        /// declines.
        /// </summary>
        private static bool ConfirmUndoCheckOutWithoutFile()
        {
            return WelralinDialog.ShowMessage(Resources.questionUndoCheckoutNoFile, Resources.titleOAS, MessageBoxButton.YesNo,
                null, default(WelralinDialog.MessageBoxIcon)) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Refreshes FileState, ActionStatus and CreatedBy on the given DocInfo from the service's
        /// extended-properties row; a null row leaves docInfo unchanged and Succeed false.
        /// </summary>
        public OperationResult UpdateExtendedProperties(DocInfo docInfo)
        {
            var result = new OperationResult { Succeed = false };

            if (docInfo == null)
            {
                result.ErrorMessage = Resources.errorDocumentInfoNull;
                return result;
            }
            var row = _documentService.GetExtendedProperties(docInfo.Class, docInfo.No, docInfo.Sheet, docInfo.Rev);

            if (row != null)
            {
                result.Succeed = true;

                // Column values are converted with ToString, so a DBNull value becomes an empty
                // string.
                docInfo.FileState = row["EDM_STATUS"].ToString();
                docInfo.ActionStatus = JaltaRix.Globals.DocAccessFromActionStatus(row["DOC_ACTION_STATUS"].ToString());
                docInfo.CreatedBy = row["HI_CREATED_BY"].ToString();
                
            }
            return result;
        }

        /// <summary>
        /// Edits object connections in a modal dialog; the edited connections go back to docInfo
        /// only when the dialog returns true.
        /// </summary>
        public OperationResult ShowConnectedObjectDialog(DocInfoBase docInfo)
        {
            var result = new OperationResult { Succeed = false };

            if (docInfo == null)
            {
                result.ErrorMessage = Resources.errorDocumentInfoNull;
                return result;
            }

            var document = new WelralinDocumentInfo
                               {
                                   Class = docInfo.Class,
                                   No = docInfo.No,
                                   Sheet = docInfo.Sheet,
                                   Rev = docInfo.Rev,
                                   ObjectConnection = docInfo.ObjectConnections
                               };

            var dialog = new FrmObjectConnectionMaintenance(document);
            // GetValueOrDefault turns a null dialog result into false, so closing without
            // confirming keeps the old connections.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                docInfo.ObjectConnections = document.ObjectConnection;
            }
            // Succeed is true whether or not the user confirmed.
            result.Succeed = true;
            return result;
        }

        /// <summary>
        /// Checks in a document whose state is "Checked Out" and whose local file exists and is not
        /// locked, then deletes the local file on success.
        /// </summary>
        public OperationResult CheckInExisting(DocInfoBase docInfo)
        {
            var result = new OperationResult { Succeed = false };

            if (docInfo == null)
            {
                result.ErrorMessage = Resources.errorDocumentInfoNull;
                return result;
            }
            var ifsCheckOutFolder = WelralinRegistry.IFSCheckOutFolder(true);

            //Validates folder setting..
            if (!Directory.Exists(ifsCheckOutFolder))
            {
                result.ErrorMessage = Resources.errorIfsFolderNotExists;
                return result;
            }

            //Validates the file state..
            if (!docInfo.FileState.Equals("Checked Out"))
            {
                result.ErrorMessage = Resources.errorFileNotCheckedOut;
                return result;
            }

            var doc = new WelralinDocumentInfo
                          {
                              Class = docInfo.Class,
                              No = docInfo.No,
                              Sheet = docInfo.Sheet,
                              Rev = docInfo.Rev,
                              FileExt = docInfo.FileExtension,
                              LocalPath = ifsCheckOutFolder,
                              LocalFileName = docInfo.FileName,
                              Type = docInfo.DocumentType
                          };
            
            //Fetch filename..
            var localFileResult = _documentService.GetLocalFileName(doc);

            if (string.IsNullOrEmpty(localFileResult.LocalFileName))
            {
                result.ErrorMessage = Resources.errorFetchNameFailed;
                return result;
            }
            doc.LocalFileName = localFileResult.LocalFileName;
            var fileName = ifsCheckOutFolder + @"\" + localFileResult.LocalFileName;

            //Test if file exists
            if (!File.Exists(fileName))
            {
                // A missing local file ends the check-in with an error naming both the file and
                // the folder.
                result.ErrorMessage = string.Format(Resources.errorFileIfsNotFound, localFileResult.LocalFileName, ifsCheckOutFolder);
                return result;
            }
            
            // #1 Check to see if the file is opened..
            if (IsFileInUse(fileName))
            {
                result.ErrorMessage = string.Format(Resources.errorFileInUse, fileName);
                return result;
            }


            // #1 Check in the file..
            result = _documentService.CheckInExisting(doc);

            //#2 Delete local file
            if (result.Succeed && File.Exists(fileName))
            {
                // The service result replaced the local one; the local file is removed only when
                // the service reports success.
                File.Delete(fileName);
            }

            // Returns the service's result unchanged.
            return result;
        }

        /// <summary>
        /// Opens the web client from the service's web settings.
        /// </summary>
        public void StartProcessInWeb()
        {
            
            var settings = _documentService.GetIfsWebSettins();
            if (!string.IsNullOrEmpty(settings.URL))
            {
                // With no process name, the URL is handed to the shell, which opens it in its
                // default handler; otherwise the named program starts with the URL as its
                // argument.
                if (string.IsNullOrEmpty(settings.ProcessName))
                {
                    Process.Start(settings.URL);
                }
                else
                {
                    Process.Start(settings.ProcessName, settings.URL);
                }
            }
            else
            {
                // An empty URL only shows a warning; nothing is started.
                ShowWarning(Resources.errorSearchUrlNotFound);
            }
        }

        /// <summary>
        /// Shows the document in specified document type (full or view)
        /// </summary>
        public bool OpenDocForView(DocumentType docType, DocInfo docInfo, TaskScheduler fromCurrentSynchronizationContext)
        {

            // Gets a copy of the full or view file under a prefixed name in the check-out folder
            // and opens it, reusing an existing copy if the user chooses.
            MessageBoxResult result = MessageBoxResult.None;

            // A null DocInfo returns false before any registry, service or file access.
            if(docInfo == null)
            {
                return false;
            }

            // Passes false to the registry read, unlike the check-out paths, and does not check
            // that the folder exists.
            var localPath = WelralinRegistry.IFSCheckOutFolder(false);

            //Reads input to determine if its a formal document or a view document
            string viewExt = System.IO.Path.GetExtension(docInfo.ViewFile);

            var doc = new WelralinDocumentInfo
            {
                Class = docInfo.Class,
                Rev = docInfo.Rev,
                No = docInfo.No,
                Sheet = docInfo.Sheet,
                LocalPath = localPath,
                Language = docInfo.Language
            };

            // Full requests use the stored document type and extension; any other DocumentType
            // value asks for the VIEW type with the view file's extension.
            if (docType == DocumentType.Full)
            {
                doc.Type = docInfo.DocumentType;
                doc.FileExt = docInfo.FileExtension;
            }
            else
            {
                doc.Type = "VIEW";
                // Substring(1) strips the leading dot; a ViewFile with no extension gives an empty ViewExt.
                doc.ViewExt = string.IsNullOrEmpty(viewExt) ? string.Empty : viewExt.Substring(1);
            }

            //Determines the file name..
            var localFileResult = _documentService.GetLocalFileName(doc);
            var localFileName = localFileResult.LocalFileName;
            // The copy's name is COPY_OF followed by the service's name, e.g. "Copy of " plus the
            // name under en-US.
            doc.LocalFileName = COPY_OF + localFileName;
            bool retVal = false;

            if (File.Exists(Path.Combine(doc.LocalPath + @"\", doc.LocalFileName)))
            {
                var fileInfo = new FileInfo(Path.Combine(doc.LocalPath + @"\", doc.LocalFileName));
                // Clears the read-only flag that WriteFileToDisk sets, so overwriting this copy
                // below does not fail on the attribute.
                fileInfo.IsReadOnly = false;


                // When the registry value DontShowWarnViewFile reads "True", the prompt is skipped
                // and the copy is fetched again.
                if (WelralinRegistry.ReadCurrentUser("Configuration", "DontShowWarnViewFile", "", false) != "True")
                {
                    // The dialog runs on the application's dispatcher through Invoke, which blocks
                    // until the user answers, so result is set before it is tested.
                    Application.Current.Dispatcher.Invoke(
                    delegate()
                    {
                        result = WelralinDialog.ShowMessage(Resources.msgDocumentExists,
                        null, MessageBoxButton.YesNo, null,
                        WelralinDialog.MessageBoxIcon.INFORMATION, "DontShowWarnViewFile", false, IntPtr.Zero); 
                
                    });                

                    // Any answer but Yes opens the existing copy unchanged; Yes replaces it with a
                    // fresh download.
                    if (result != MessageBoxResult.Yes)
                    {
                        OpenDocument(doc);
                        retVal = true;
                    }
                    else
                    {
                        retVal = WriteFileToDisk(doc);
                    }
                }
                else
                {
                    retVal = WriteFileToDisk(doc);
                }
            }
            else
            {
                retVal = WriteFileToDisk(doc);
            }
            return retVal;
        }
        /// <summary>
        /// Opens the document in the web client
        /// </summary>
        public void OpenDocInWeb(DocInfo docInfo)
        {
            // The document's class, number, revision and sheet are keyed for UrlConfig to build
            // the document link from.
            var webReplacementValues = new Hashtable
                                         {
                                             { "Welralin_DocClass", docInfo.Class},
                                             { "Welralin_DocNo", docInfo.No},
                                             { "Welralin_DocRevision", docInfo.Rev},
                                             { "Welralin_DocSheet", docInfo.Sheet }
                                         };
            
            var strHyperlink = JaltaRix.UrlConfig.DocumentInfoUrl(webReplacementValues, false);

            WelralinDebug.Instance.WriteLine(string.Format("Hyperlink: {0}", strHyperlink), default(WELRALINTraceStatus));
            // An empty link does nothing and shows no message.
            if (!string.IsNullOrEmpty(strHyperlink))
            {
                // Links to the Ifs.Fnd.Explorer.application ClickOnce deployment are launched
                // through dfshim's ShOpenVerbApplication entry point via rundll32; other links go
                // to ProcessTools.LaunchUrl.
                if (strHyperlink.Contains("Ifs.Fnd.Explorer.application"))
                {
                    Process.Start("rundll32.exe", "dfshim.dll,ShOpenVerbApplication " + strHyperlink);
                }
                else
                {
                    ProcessTools.LaunchUrl(strHyperlink, "");
                }
            }
        }
        /// <summary>
        /// Returns a collection with connected objects for a person
        /// </summary>
        private IList<ConnectedObject> GetConnectedObjectsList()
        {
            // Straight service call, used by ConnectedObjects to fill its cache.
            return _documentService.GetConnectedObjectsList();
        }
        /// <summary>
        /// Opens the document. The file needs to be written to disk first!
        /// </summary>
        private void OpenDocument(WelralinDocumentInfo doc)
        {

            
            // Runs on a thread-pool task on the default scheduler, so callers return at once; the
            // task waits one second before opening.
            Task.Factory.StartNew(() =>
            {                        
                System.Threading.Thread.Sleep(1000);
                
                // VIEW documents and a null ApplicationApi use the shell opener; otherwise the
                // host application opens the file when it supports it and default opening is off.
                var api = doc.Type != "VIEW" ? ApplicationApi : null;
                var fileName = Path.Combine(doc.LocalPath, doc.LocalFileName);

                if (api != null && !api.UseDefaultOpener && api.IsSupportedFile(fileName))
                {
                    var appDoc = api.OpenDocument(fileName, false);
                    // When the host returns no document, nothing is activated.
                    if (appDoc != null) api.ActivateDocument(appDoc);
                }
                else
                {
                    //Opens the document in the asociatied windows application..
                    Process.Start(Path.Combine(doc.LocalPath, doc.LocalFileName));
                }
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }
        /// <summary>
        /// Writes the View-file to local disk
        /// </summary>
      
        private bool WriteFileToDisk(WelralinDocumentInfo doc)
        {
            //Fetch file..
            var resultOperation = _documentService.GetDocument(doc);
            // When the service reports the file as streamed, the file is expected at the path
            // FullFileName gave before the rename below.
            doc.DataStreamed = resultOperation.FileStreamed;
            var sourceFilename = doc.FullFileName;
            // From here on, FullFileName and LocalFileName refer to the prefixed copy name.
            doc.LocalFileName = COPY_OF + resultOperation.LocalFileName;
            if(doc.DataStreamed)
            {
                // An existing prefixed copy is deleted first, because File.Move fails when the
                // target exists.
                if(File.Exists(doc.FullFileName))
                {
                    File.Delete(doc.FullFileName);
                }
                File.Move(sourceFilename, doc.FullFileName);
            }
            // Is the file in use by another process?
            var isFileInUseNow = IsFileLocked(new FileInfo(Path.Combine(doc.LocalPath + @"\", doc.LocalFileName)));

            // If the file already exists, we have to check the WelralinDocumentInfo object if we are to replace it. If not replace, then just open it.
            // #1 First check to see if the file is already in use. If yes, then just open the file.. else continue.
            if (isFileInUseNow)
            {
                // A locked prefixed copy stops the write with a message and returns false; a copy
                // that does not exist counts as unlocked.
                ShowInfo(Resources.msgDocumentIsInUse);
                return false;
            }
            else
            {
                var retval = false;
                // Adds a trailing backslash so that LocalPath + LocalFileName forms a valid path.
                if (!doc.LocalPath.EndsWith(@"\")) doc.LocalPath += @"\";
                if (resultOperation.FileBytes != null)
                {
                    // #1 Write the file..
                    File.WriteAllBytes(doc.LocalPath + doc.LocalFileName, resultOperation.FileBytes);
                    var fileInfo = new FileInfo(doc.FullFileName);
                    // The written copy is made read-only; OpenDocForView clears this flag before
                    // any later overwrite.
                    fileInfo.IsReadOnly = true;
                    OpenDocument(doc);
                    retval = true;
                }
                else if (doc.DataStreamed)
                {
                    // Streamed files are already in place, so they only need opening.
                    OpenDocument(doc);
                    retval = true;
                }
                else if (doc.Type != "VIEW") //Try with view if normal failed
                {
                    //Backup attempt
                    doc.Type = "VIEW";
                    // A failed non-VIEW fetch is retried once as VIEW under the same prefixed
                    // name; this copy is not made read-only.
                    resultOperation = _documentService.GetDocument(doc);
                    if (resultOperation.FileBytes != null)
                    {
                        // #1 Write the file..
                        File.WriteAllBytes(doc.LocalPath + doc.LocalFileName, resultOperation.FileBytes);
                        OpenDocument(doc);
                        retval = true;
                    }
                    else
                    {
                        ShowError(Resources.msgFileNotLoaded);
                    }
                }
                else
                {
                    // Reached when a VIEW fetch returned neither bytes nor a streamed file.
                    ShowError(Resources.msgFileNotLoaded);
                }
                return retval;
            }
        }
        /// <summary>
        /// Determines if a file is in use by somebody else, returns true if that is the case
        /// </summary>
        private static bool IsFileLocked(FileInfo file)
        {
            // #1 File exists?
            if(File.Exists(file.FullName) == false)
            {
                // A missing file cannot be locked, so false is returned before any open is tried.
                return false;
            }

            FileStream stream = null;
            // An exclusive read-write open with FileShare.None throws an IOException while any
            // other handle is open on the file.
            try
            {
                // #1.1.2 Try to open the file, throw ex. if it fails..
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                // The test handle is closed at once so that the check does not itself lock the
                // file.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
        /// <summary>
        /// Shows text in a messagebox
        /// </summary>
        private void ShowInfo(string message)
        {
            // Invoke runs the dialog synchronously on the dispatcher captured at construction,
            // blocking the caller until it is closed.
            _dispatcher.Invoke(
                    delegate()
                    {
                        WelralinDialog.ShowMessage(message, Resources.titleOAS, MessageBoxButton.OK, null,
                                                 default(WelralinDialog.MessageBoxIcon));
                
                    });
        }

        private void ShowWarning(string message)
        {
            // Same dialog call as ShowInfo, with the same default icon.
            _dispatcher.Invoke(
                    delegate()
                    {
                        WelralinDialog.ShowMessage(message, Resources.titleOAS, MessageBoxButton.OK, null,
                                                 default(WelralinDialog.MessageBoxIcon));
                
                    });
        }

        private void ShowError(string message)
        {
            // Same dialog call as ShowInfo and ShowWarning.
            _dispatcher.Invoke(
                    delegate()
                    {
                        WelralinDialog.ShowMessage(message, Resources.titleOAS, MessageBoxButton.OK, null,
                                                 default(WelralinDialog.MessageBoxIcon));
                    });
        }



        /// <summary>
        /// Find out if the file is locked (in use).
        /// </summary>
        /// <param name="fileName">The file with full path..</param>
        private bool IsFileInUse(string fileName)
        {
            // Same exclusive-open test as IsFileLocked, but without its existence check: a missing
            // file raises FileNotFoundException, an IOException, so it is reported as in use.
            var file = new FileInfo(fileName);
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

    }

}
