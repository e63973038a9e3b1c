using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using JaltaRix;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Styles;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities;
using WelveVia.UI.Windows.RevisionHistoryWindow;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

namespace WelveVia.UI.Windows.ObjectConnectionWindow
{
    /// <summary>
    /// The search and object-connection window. It logs on when shown, hands the view models their
    /// LogOnMessage, and turns their messages into its results (Result, DocumentResult, Query), the
    /// revision-history window and closing.
    /// </summary>
    public partial class ObjectConnectionWindow : WelralinWindow
    {
        private RevisionsHistoryWindow _revisionWindow;
        private bool _cleanedUp;

        public ObjectConnectionWindow(ConnectedObject targetConnectedObject, bool singleSelection = false, bool fileSelecting = false,
            List<WelralinConnectionObject> selectedObjects = null)
            : this(CreateViewModel(default(ADDOMSOType), targetConnectedObject, singleSelection, fileSelecting, selectedObjects))
        {
        }

        /// <summary>
        /// The view model, built after the theme is loaded into the application (which is created here
        /// when an Office add-in opens the window): its tabs read resources of the theme.
        /// </summary>
        public static ObjectConnectionWindowViewModel CreateViewModel(ADDOMSOType applicationType, ConnectedObject targetConnectedObject, bool singleSelection,
            bool fileSelecting, List<WelralinConnectionObject> selectedObjects, string cmdParameters = null)
        {
            AppearanceManager.Sync();
            return new ObjectConnectionWindowViewModel(applicationType, targetConnectedObject, singleSelection, fileSelecting, selectedObjects, null, cmdParameters);
        }

        public ObjectConnectionWindow(ObjectConnectionWindowViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
            var messenger = viewModel.MessengerInstance;
            messenger.Register<SearchDialogResultDeterminatedMessage>(this, m =>
                Result = m.SelectedConnectedObjectsList?.Cast<WelralinConnectionObject>().ToList());
            messenger.Register<DocumentWasSelectedMessage>(this, m =>
            {
                DocumentResult = m.SelectedDocumentResult;
                CloseLater();
            });
            messenger.Register<SearchQueryWasSetMessage>(this, m =>
            {
                Query = m.SqlExpression;
                CloseLater();
            });
            messenger.Register<CloseWindowMessage>(this, m => CloseLater());
            messenger.Register<ShowRevisionHistoryClickedMessage>(this, ShowRevisionHistory);
            messenger.Register<CloseRevisionWindowMessage>(this, m => _revisionWindow?.Close());
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            Loaded += (s, e) =>
            {
                if (new DataAccess().LogOn())
                    messenger.Send(new LogOnMessage());
            };
            Closing += OnClosing;
        }

        public ObjectConnectionWindowViewModel ViewModel { get; private set; }

        /// <summary>The objects chosen on the Selected tab; null when the window closed without a choice.</summary>
        public List<WelralinConnectionObject> Result { get; private set; }

        /// <summary>The document picked from the results or the recently used list.</summary>
        public SelectedDocumentResult DocumentResult { get; private set; }

        /// <summary>The SQL composed for a built-in query.</summary>
        public string Query { get; private set; }

        private void CloseLater()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (IsLoaded)
                    Close();
            }));
        }

        private void ShowRevisionHistory(ShowRevisionHistoryClickedMessage message)
        {
            _revisionWindow = new RevisionsHistoryWindow(new RevisionsHistoryViewModel(message.DocumentNumber, message.DocumentRevision, ViewModel)) { Owner = this };
            _revisionWindow.ShowDialog();
            _revisionWindow = null;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ObjectConnectionWindowViewModel.WindowMode))
                return;
            SearchTabs.Visibility = ViewModel.WindowMode == MainWindowMode.Search ? Visibility.Visible : Visibility.Collapsed;
            BusinessObjectResults.Visibility = ViewModel.WindowMode == MainWindowMode.BussinessObjectResults ? Visibility.Visible : Visibility.Collapsed;
            DocumentResults.Visibility = ViewModel.WindowMode == MainWindowMode.FindDocumentResults ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>The first close waits for the view models' clean-up (window geometry, recently used lists), then closes.</summary>
        private async void OnClosing(object sender, CancelEventArgs e)
        {
            if (_cleanedUp)
                return;
            e.Cancel = true;
            _cleanedUp = true;
            ViewModel.MessengerInstance.Unregister(this);
            await ViewModel.CleanUp();
            await Dispatcher.BeginInvoke(new Action(Close));
        }
    }
}
