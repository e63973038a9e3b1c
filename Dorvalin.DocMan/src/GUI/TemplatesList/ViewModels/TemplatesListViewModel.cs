/*
 * Loads the ERP templates for the running Office application's document type and lets the user
 * pick one for the templates dialog. The constructor fills Templates, preselects the first entry
 * and builds the three commands. Get-template and create-document both store which button was
 * pressed and raise OnButtonOkClicked, but only when a template is selected. Cancel raises
 * OnButtonCancelClicked without setting ClickedButton. The read-only properties expose the
 * selected template's fields and return null when none is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using JaltaRix;
using Welralin.Fnd.Base;

namespace Dorvalin.DocMan.GUI.TemplatesList.ViewModels
{
    /// <summary>
    /// The ERP's templates for the current Office application: the user picks one and either gets the template
    /// itself (GetTemplate) or creates a new document from it (CreateDocument).
    /// </summary>
    public class TemplatesListViewModel
    {
        public enum ClickedButtonEnum { None, GetTemplate, CreateDocument }

        private DocTemplate _selectedTemplate;

        public TemplatesListViewModel(bool openDynamicDialog, bool openTemplateList)
        {
            IsCreateDocumentVisible = openDynamicDialog;
            IsGetTemplateVisible = openTemplateList;
            var api = Globals.Instance.ApplicationApi;
            // Without an application API the list is empty, SelectedTemplate stays null, and the
            // OK commands do nothing.
            Templates = api == null ? new List<DocTemplate>() : new DataAccess().LoadTemplatesList(DocumentType(api.ApplicationType));
            SelectedTemplate = Templates.FirstOrDefault();
            GetTemplateCommand = new DelegateCommand(() => Click(ClickedButtonEnum.GetTemplate));
            CreateDocumentCommand = new DelegateCommand(() => Click(ClickedButtonEnum.CreateDocument));
            // Cancel leaves ClickedButton at None, so the caller can tell a cancel apart from an
            // OK.
            CancelCommand = new DelegateCommand(() => OnButtonCancelClicked?.Invoke());
        }

        public List<DocTemplate> Templates { get; }
        public bool IsGetTemplateVisible { get; }
        public bool IsCreateDocumentVisible { get; }
        public ICommand GetTemplateCommand { get; }
        public ICommand CreateDocumentCommand { get; }
        public ICommand CancelCommand { get; }
        public ClickedButtonEnum ClickedButton { get; private set; }
        public Action OnButtonOkClicked { get; set; }
        public Action OnButtonCancelClicked { get; set; }

        public DocTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set => _selectedTemplate = value;
        }

        public string Title => _selectedTemplate?.DocTitle;
        public string Extension => _selectedTemplate?.FileExtension;
        /// <summary>
        /// Falls back to the plain class when the template class is empty: TemplateClassValue ""
        /// with ClassValue "LTR" gives "LTR".
        /// </summary>
        public string TemplateClass => string.IsNullOrEmpty(_selectedTemplate?.TemplateClassValue) ? Class : _selectedTemplate.TemplateClassValue;
        public string Class => _selectedTemplate?.ClassValue;
        public string ClassDescription => _selectedTemplate?.ClassDescription;
        public string No => _selectedTemplate?.DocNumber;
        public string Sheet => _selectedTemplate?.DocSheet;
        public string Rev => _selectedTemplate?.DocRevision;
        public string Format => _selectedTemplate?.FormatValue;
        public string FormatDescription => _selectedTemplate?.FormatDescription;
        public string Language => _selectedTemplate?.LanguageCode;

        /// <summary>The ERP's document type of an Office application (EDM_APPLICATION.FILE_TYPE).</summary>
        public static string DocumentType(ADDOMSOType type)
        {
            switch (type)
            {
                case ADDOMSOType.acExcel: return "EXCEL";
                case ADDOMSOType.acPowerPoint: return "POWERPOINT";
                case ADDOMSOType.acOutlook: return "OUTLOOK";
                default: return "WORD";
            }
        }

        private void Click(ClickedButtonEnum button)
        {
            // With no selection, ClickedButton is left unchanged and OnButtonOkClicked is not
            // raised.
            if (_selectedTemplate == null)
                return;
            ClickedButton = button;
            OnButtonOkClicked?.Invoke();
        }
    }
}
