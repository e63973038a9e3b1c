/*
 * Opens the object-connection window as a modal dialog and hands back what the user picked, the
 * document chosen and the query. A document search also runs two named-pipe server threads while
 * its window is open. One pipe validates a client. The other reads search requests and posts them
 * to the window's dispatcher, which runs them through Apply on the UI thread. ActiveSearchWindow
 * and UsingShowDialog are set only while Show blocks. Pipe servers are started after the window is
 * registered and are stopped by disposal once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using Welralin.Fnd.Base;
using WelveVia.UI.SearchDialogLogic;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities;
using WelveVia.UI.Views.Predefined;
using WelveVia.UI.Views.SearchByField;
using WelveVia.UI.Views.SearchByObject;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

namespace WelveVia.UI
{
    /// <summary>What a search dialog returned to its caller.</summary>
    public class SearchDialogResult
    {
        public List<WelralinConnectionObject> SelectedConnectionObjectsResult { get; set; }
        public SelectedDocumentResult DocumentSearchResult { get; set; }
        public string Query { get; set; }
        /// <summary>
        /// True when any one of the three parts is set. With both result lists null and Query "",
        /// it is false, so a cancelled dialog can be told apart from one that returned something.
        /// </summary>
        public bool HasResults => SelectedConnectionObjectsResult != null || DocumentSearchResult != null || !string.IsNullOrEmpty(Query);
    }

    /// <summary>
    /// Opens the search and object-connection window for the add-ins and programs: modal, one at a
    /// time (ActiveSearchWindow). A document search also serves OAS's named pipes while it is open.
    /// </summary>
    public static class SearchDialog
    {
        /// <summary>
        /// Set by Show for as long as the modal window is open. SearchDocuments refuses to open a
        /// second window while it is not null, but ShowDialog does not check it.
        /// </summary>
        public static Window ActiveSearchWindow { get; set; }

        /// <summary>True while the active window runs modally (Excel switches it to modeless).</summary>
        public static bool UsingShowDialog { get; set; }

        /// <summary>
        /// Single selection takes effect only when isMultiselect is false: singleSelection true
        /// with isMultiselect true gives the view model false. No pipe servers are started on this
        /// path.
        /// </summary>
        public static SearchDialogResult ShowDialog(ConnectedObject targetConnectedObject, bool singleSelection, bool fileSelecting = false,
            List<WelralinConnectionObject> objects = null, ADDOMSOType applicationType = default(ADDOMSOType), bool isTwinObj = false,
            Window window = null, bool isMultiselect = false)
        {
            var viewModel = ObjectConnectionWindow.CreateViewModel(applicationType, targetConnectedObject, singleSelection && !isMultiselect, fileSelecting, objects);
            return Show(new ObjectConnectionWindow(viewModel) { Owner = window }, null);
        }

        /// <summary>
        /// The document search; search text given here fills the key-attribute field and starts the
        /// search. Returns null when a search window is open already.
        /// </summary>
        public static SearchDialogResult SearchDocuments(bool fileSelecting, ADDOMSOType applicationType, string search = null)
        {
            // Returns null rather than an empty result, so a caller can tell "already open" from
            // "nothing chosen".
            if (ActiveSearchWindow != null)
                return null;
            // The target is fixed to document revisions, whatever application asks.
            var target = new ConnectedObject("DocIssue", "Document Revision", "DOC_ISSUE_REFERENCE");
            var viewModel = ObjectConnectionWindow.CreateViewModel(applicationType, target, true, fileSelecting, null, search);
            // The using block disposes the pipe servers once Show returns or throws, which stops
            // their threads.
            using (var pipes = new PipeServers(viewModel))
                return Show(new ObjectConnectionWindow(viewModel), pipes);
        }

        private static SearchDialogResult Show(ObjectConnectionWindow window, PipeServers pipes)
        {
            ActiveSearchWindow = window;
            UsingShowDialog = true;
            try
            {
                // The servers must start before ShowDialog, which blocks until the window closes.
                // Requests posted to the dispatcher are still run by the modal message loop.
                pipes?.Start(window.Dispatcher);
                window.ShowDialog();
            }
            finally
            {
                // This runs even when ShowDialog throws, so a failed window does not block later
                // document searches.
                UsingShowDialog = false;
                ActiveSearchWindow = null;
            }

            // The result is built from the closed window even after a cancel. Any part may then be
            // null, which HasResults reflects.
            return new SearchDialogResult { SelectedConnectionObjectsResult = window.Result, DocumentSearchResult = window.DocumentResult, Query = window.Query };
        }

        /// <summary>Runs a search that OAS sent through the pipes in the open window's By Field, By Object or Predefined tab.</summary>
        public static void Apply(ObjectConnectionWindowViewModel viewModel, SearchPipeProtocol.SearchRequest request)
        {
            // Order of precedence: a standard query goes to the Predefined tab, then an object
            // search to By Object, and only otherwise the text goes to By Field.
            var pages = viewModel.TabPages.Select(p => p.ViewModel).ToList();
            if (!string.IsNullOrEmpty(request.StandardQuery))
            {
                var predefined = pages.OfType<PredefinedViewModel>().FirstOrDefault();
                // When there is no Predefined tab, the request is dropped, because the method
                // returns either way. The selected tab is not changed on this path.
                predefined?.RunPredefinedCommand.Execute(request.StandardQuery);
                return;
            }

            // The By Object tab is used only when both an object search and that tab exist;
            // otherwise control falls through to By Field.
            var objectSearch = SearchPipeProtocol.ObjectSearch(request);
            var byObject = pages.OfType<SearchByObjectViewModel>().FirstOrDefault();
            if (objectSearch != null && byObject != null)
            {
                viewModel.SelectedTab = viewModel.TabPages.First(p => p.ViewModel == byObject);
                byObject.Apply(objectSearch);
                return;
            }

            var byField = pages.OfType<SearchByFieldViewModel>().FirstOrDefault();
            if (byField == null)
                return;
            // The text can fill both fields. For example, KeyAttribs, Attribs and Defaults all
            // false with Contents true leaves the key field empty and puts Search in the content
            // field.
            byField.SearchKeyAttribText = request.KeyAttribs || request.Attribs || request.Defaults ? request.Search : string.Empty;
            byField.SearchOraContentText = request.Contents ? request.Search : string.Empty;
            // Levels are matched by Value against the validated release level. When none matches,
            // the tab keeps the level it already had.
            var level = byField.ReleaseLevelCollection.FirstOrDefault(l => l.Value == request.Validation?.ReleaseLevel);
            if (level != null)
                byField.SelectedReleaseLevel = level;
            viewModel.SelectedTab = viewModel.TabPages.First(p => p.ViewModel == byField);
            // The search runs only if the tab's own command allows it, for example when its fields
            // are valid.
            if (byField.ButtonSearchCommand.CanExecute(null))
                byField.ButtonSearchCommand.Execute(null);
        }

        /// <summary>The two pipe servers of an open document search, each answering one client at a time.</summary>
        private sealed class PipeServers : IDisposable
        {
            private readonly ObjectConnectionWindowViewModel _viewModel;
            /// <summary>
            /// Volatile because Dispose sets it on the UI thread while both server threads read it.
            /// </summary>
            private volatile bool _stopped;
            /// <summary>
            /// Written by the validation pipe thread and read by the setting pipe thread. It keeps
            /// the result of the latest validation exchange.
            /// </summary>
            private SearchPipeProtocol.Validation _validation;

            public PipeServers(ObjectConnectionWindowViewModel viewModel)
            {
                _viewModel = viewModel;
            }

            /// <summary>
            /// The validation pipe is two-way: it reads the client's message and writes a reply.
            /// The setting pipe only reads. Apply is posted with BeginInvoke because the view
            /// models belong to the UI thread, and the pipe thread does not wait for it to finish.
            /// </summary>
            public void Start(System.Windows.Threading.Dispatcher dispatcher)
            {
                Serve(SearchPipeProtocol.ValidationPipeName, PipeDirection.InOut, stream =>
                {
                    var writer = new StreamWriter(stream) { AutoFlush = true };
                    // The writer flushes each write, so the client gets the reply before the pipe
                    // is closed.
                    _validation = SearchPipeProtocol.Validate(new StreamReader(stream), writer, IsKnownObjectType);
                });
                Serve(SearchPipeProtocol.SettingViewModelPipeName, PipeDirection.In, stream =>
                {
                    // The request is read against the last stored validation, which is still null
                    // if no client has validated yet.
                    var request = SearchPipeProtocol.ReadSearchRequest(new StreamReader(stream), _validation);
                    dispatcher.BeginInvoke(new Action(() => Apply(_viewModel, request)));
                });
            }

            private static bool IsKnownObjectType(string objectType)
            {
                // Object type names are compared without regard to case against the connected
                // objects DocsManager knows.
                return DocsManager.Instance.ConnectedObjects.Any(o => string.Equals(o.ObjectNameValue, objectType, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>
            /// Each pipe gets one background thread, which does not keep the process alive. The
            /// thread loops: create a server instance, wait for one client, handle it, dispose the
            /// instance, repeat until stopped. A failure to create the server ends the thread for
            /// good.
            /// </summary>
            private void Serve(string pipeName, PipeDirection direction, Action<NamedPipeServerStream> handle)
            {
                new Thread(() =>
                {
                    while (!_stopped)
                    {
                        NamedPipeServerStream server;
                        try
                        {
                            // A limit of one instance means only one client at a time. If another
                            // server already owns the name, creation throws and the thread ends.
                            server = new NamedPipeServerStream(pipeName, direction, 1);
                        }
                        catch (Exception ex)
                        {
                            // Another search dialog serves this pipe, or the platform has no named pipes.
                            WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                            return;
                        }

                        using (server)
                        {
                            try
                            {
                                server.WaitForConnection();
                                // Checked again after waking, because Dispose's wake-up client
                                // also completes WaitForConnection and must not be handled as a
                                // request.
                                if (!_stopped)
                                    handle(server);
                            }
                            catch (Exception ex)
                            {
                                // A client that went away mid-exchange; wait for the next one.
                                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                            }
                        }
                    }
                }) { IsBackground = true, Name = pipeName }.Start();
            }

            /// <summary>
            /// Sets the stop flag first, then connects briefly, for up to 100 ms, to each pipe to
            /// release a blocked WaitForConnection. Connection failures, such as a thread that has
            /// already ended, are ignored.
            /// </summary>
            public void Dispose()
            {
                _stopped = true;
                // Wake the servers that wait for a client, so that their threads end.
                foreach (var name in new[] { SearchPipeProtocol.ValidationPipeName, SearchPipeProtocol.SettingViewModelPipeName })
                {
                    try
                    {
                        using (var client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                            client.Connect(100);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
