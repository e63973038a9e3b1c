/*
 * View model for the dialog that lists reports for XML export and lets the user pick a target
 * folder. ShowExportXmlDialog stores the report list, builds a fresh window bound to this instance
 * and fills the checklist with every given report ticked. It turns overwrite on, then blocks in
 * ShowDialog until the window closes. The commands are created lazily and cached, and Cancel
 * closes the window that call created.
 */
using WelralinFndWPF.Controls.Dialogs;
using JaltaRix.GUI;
using WelralinFndWPF.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Welralin.Fnd.GUI.Helpers;
using JaltaRix;
using JaltaRix.ApplicationAPI;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab.ExportXMLMap
{
    public partial class ExportXmlViewModel : ViewModelBase
    {
        #region Fields
        private ICommand _browsFilePathCommand;
        private ICommand _exportCommand;
        private ICommand _cancelCommand;
        #endregion

        public string SelectedCategory { get; set; }
        public List<ListItems> CheckedItems { get; set; } = new List<ListItems>();

        #region Properties
        #region string Properties
        private string _filePath;
        public string FilePath
        {
            get => _filePath;
            set
            {
                // The equality guard raises PropertyChanged only on a real change, so writing the
                // same path again does not refresh the bindings.
                if (_filePath == value) return;
                _filePath = value;
                RaisePropertyChanged(() => FilePath);
            }
        }
        #endregion

        #region Boolean Properties
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }
        private bool _overwriteFilesChecked;
        public bool OverwriteFilesChecked
        {
            get => _overwriteFilesChecked;
            set
            {
                if (_overwriteFilesChecked == value) return;
                _overwriteFilesChecked = value;
                RaisePropertyChanged(() => OverwriteFilesChecked);
            }
        }
        #endregion

        public ObservableCollection<ListItems> ExportXmlListItems { get; set; } = new ObservableCollection<ListItems>();
        /// <summary>
        /// Each ShowExportXmlDialog call replaces this list rather than merging into it.
        /// </summary>
        private List<QuickReport> QuickReports = new List<QuickReport>();


        #endregion

        #region Commands
        /// <summary>
        /// Each command is created on first access, and the same instance is returned afterwards.
        /// </summary>
        public ICommand BrowsFilePathCommand => _browsFilePathCommand ??
                                       (_browsFilePathCommand = new RelayCommand(OnBrowsFilePathCommand));
        public ICommand ExportCommand => _exportCommand ??
                                                (_exportCommand = new RelayCommand(OnExportCommand));

        public ICommand CancelCommand => _cancelCommand ??
                                                (_cancelCommand = new RelayCommand(OnCancelCommand));

        #endregion

        private void OnBrowsFilePathCommand()
        {
            using (var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The folder dialog is owned by the host application's window handle, and FilePath
                // changes only when the user confirms with OK.
                using (var win = new Win32Window(Globals.Instance.ApplicationApi.GetWindowHandle()))
                {
                    if (folderBrowserDialog.ShowDialog(win) == System.Windows.Forms.DialogResult.OK)
                    {
                        FilePath = folderBrowserDialog.SelectedPath;
                    }
                }
            }
        }

        public void ShowExportXmlDialog(List<QuickReport> ExportXmlList, List<QuickReport> ReportList)
        {
            QuickReports = ReportList;
            // A new window is created on each call, bound to this same view model instance.
            _exportXmlView = new ExportXmlView(this);

            // Clearing first stops a second call from appending to the previous rows. Each report
            // becomes a ticked row named by OriginalReportName, duplicates included.
            ExportXmlListItems.Clear();
            foreach (var report in ExportXmlList)
            {
                var listItem = new ListItems { ReportName = report.OriginalReportName, IsChecked = true };

                ExportXmlListItems.Add(listItem);
            }
            // Overwrite is switched back on each time the dialog opens, whatever the last choice
            // was.
            OverwriteFilesChecked = true;
            _exportXmlView.ShowDialog();



       
        }

  

        private ExportXmlView _exportXmlView;
 

        public void OnCancelCommand()
        {
            // Relies on ShowExportXmlDialog having created the window. Called before that,
            // _exportXmlView is null and Close throws NullReferenceException.
            _exportXmlView.Close();
        }



    }
}
