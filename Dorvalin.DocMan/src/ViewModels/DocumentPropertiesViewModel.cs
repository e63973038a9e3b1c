/*
 * Backs a view listing MailItemProperties entries. The constructor copies the given list into the
 * observable MailItems collection the view binds to. The cancel command only raises Closing,
 * leaving the subscriber to close the view. The open-in-web command looks up an item by document
 * number, builds a DocInfo from it and hands it to OpenDocInWeb. That method fills the document
 * identifiers into the configured document info URL and launches it, either through the ClickOnce
 * shim or as an ordinary URL, showing and tracing any failure.
 */
using System;
using System.Windows.Input;
using WelralinFndWPF.Infrastructure;
using JaltaRix;
using WelveVia.Library;
using WelveVia.Library.FindDocumentService.Entities;
using Welralin.Fnd.Base;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using WelralinFndWPF.Controls;
using System.Diagnostics;

namespace Dorvalin.DocMan.ViewModels
{
    public class DocumentPropertiesViewModel : ViewModelBase
    {
		private IList<MailItemProperties> _mailItemProperties;
		
		private ObservableCollection<MailItemProperties> _mailItemPropsObservableCollection;      

        public ObservableCollection<MailItemProperties> MailItems
        {
            get
            {
                return _mailItemPropsObservableCollection;
            }
            set
            {
                _mailItemPropsObservableCollection = value;                
                // Raising the change lets a binding pick up a replaced collection; changes to
                // items inside it are reported by the collection itself.
                RaisePropertyChanged(() => MailItems);
            }
        }
        
        #region Commands
        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            // Created on first read and reused afterwards.
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(OnCancelCommand)); }
        }

        private ICommand _openInWebDocumentInfo;
        public ICommand OpenDocumentInfoInWeb
        {
            get { return _openInWebDocumentInfo ?? (_openInWebDocumentInfo = new RelayCommand<string>(OnOpenInWebDocumentInfo)); }
        }
        #endregion Commands

        public event EventHandler Closing;

        public DocumentPropertiesViewModel(IList<MailItemProperties> mailItemProperties)
        {
            _mailItemProperties = mailItemProperties;
            // The items are copied, so adding to or removing from MailItems leaves the passed list
            // unchanged; a null list makes the constructor throw.
            MailItems = new ObservableCollection<MailItemProperties>(_mailItemProperties);
        }

        #region Command Methods
        private void OnCancelCommand()
        {
            OnClosing();
        }
        #endregion Command Methods

        #region Methods
        private void OnClosing()
        {
            // Copying to a local keeps a handler removed between the null check and the call from
            // causing a null reference.
            var handler = Closing;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

		private void OnOpenInWebDocumentInfo(string docNumber)
		{
			// The first item with that number wins; no match means the command does nothing.
			var mailItemProperties = MailItems.FirstOrDefault(m => m.DocNumber == docNumber);
			if (mailItemProperties != null)
			{
				var docInfo = new DocInfo
				{
					Class = mailItemProperties.DocClass,
					Rev = mailItemProperties.DocRevision,
					No = mailItemProperties.DocNumber,
					Sheet = mailItemProperties.DocSheet
				};
				OpenDocInWeb(docInfo);
			}
		}	

		public void OpenDocInWeb(DocInfo docInfo)
        {
            // The keys are the placeholder names passed to UrlConfig.DocumentInfoUrl, which builds
            // the link from them.
            var replacements = new System.Collections.Hashtable
			{
				{"Welralin_DocClass",	docInfo.Class	},
				{"Welralin_DocNo",		docInfo.No		},
				{"Welralin_DocRevision", docInfo.Rev	},
				{"Welralin_DocSheet",docInfo.Sheet		}
			};

            // This call sits outside the try, so an exception while building the URL reaches the
            // caller instead of the dialog.
            var hyperlink = UrlConfig.DocumentInfoUrl(replacements);

            try
            {
                var debugHyperlink = hyperlink;
                WelralinDebug.Instance.WriteLine(String.Format("Hyperlink: {0}", debugHyperlink), WELRALINTraceStatus.Ok);
                // An empty or null link is only logged.
                if (!string.IsNullOrEmpty(hyperlink))
                {
                    // Links naming that application manifest are opened through rundll32 and
                    // dfshim's ShOpenVerbApplication, the ClickOnce launcher, while all other
                    // links go to ProcessTools.LaunchUrl.
                    if (hyperlink.Contains("Ifs.Fnd.Explorer.application"))
                        global::System.Diagnostics.Process.Start("rundll32.exe", "dfshim.dll,ShOpenVerbApplication " + hyperlink);
                    else
                        ProcessTools.LaunchUrl(hyperlink, "");

                }
            }
            catch (Exception ex)
            {                
                // The message names the link and the reason; it is shown first and then traced as
                // a failure.
                var err = String.Format("Failed trying to use hyperlink: '{0}'\nReason: \n{1}",
                                        hyperlink, ex.Message);
                WelralinDialog.ShowMessage(err);
                WelralinDebug.Instance.WriteLine(err, WELRALINTraceStatus.Fail);
            }
        }
        #endregion Methods

    }
}
