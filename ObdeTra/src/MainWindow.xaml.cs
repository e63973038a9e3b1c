/*
 * Builds the main window around a MainViewModel that receives the documents and startup flags, and
 * gives it a close callback so it can end the dialog itself. When the window closes, the view
 * model is asked to save its check-in dialog settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ObdeTra.Controls;
using WelralinFndWPF.Styles;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Application = System.Windows.Application;
using ComponentDispatcher = System.Windows.Interop.ComponentDispatcher;
using DataObject = System.Windows.DataObject;
using MessageBox = System.Windows.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace ObdeTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private readonly MainViewModel mainViewModel;

        public MainWindow(List<DocumentViewModel> documents, ADDOMSOType applicationType, bool revTabFocus = false, bool LoadByDefault = false, bool isLoadDefault = false, bool createFromTemplate = false, JaltaRix.ApplicationAPI.IApplicationApi application = null)
        {
            AppearanceManager.Sync();
            InitializeComponent();
            mainViewModel = new MainViewModel(documents, applicationType, revTabFocus, LoadByDefault, isLoadDefault, createFromTemplate, application)
            {
                CloseAction = (ok) =>
                {
                    // DialogResult can only be set on a window shown modally, so the result is
                    // passed on only while the thread is modal; a window opened non-modally is
                    // just closed.
                    if (ComponentDispatcher.IsThreadModal)
                    {
                        this.DialogResult = ok;
                    }
                    this.Close();
                }
            };//sets the action
            this.DataContext = mainViewModel;
        }

        private async void WelralinWindow_Closing(object sender, CancelEventArgs e)
        {
            // The handler returns at the first await without setting e.Cancel, so closing goes
            // ahead and does not wait for the save to finish.
            await mainViewModel.SaveCheckInDialogSettings();
        }
    }
}
