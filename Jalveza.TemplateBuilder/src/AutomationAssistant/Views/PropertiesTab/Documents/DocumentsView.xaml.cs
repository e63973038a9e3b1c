/*
 * Code-behind for a WPF user control that does nothing beyond loading its XAML-defined layout in
 * the constructor. It holds no state or logic of its own, so its bindings resolve against whatever
 * DataContext the hosting code assigns.
 */
using System.Windows;
using System.Windows.Controls;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Documents;
using JaltaRix.GUI;
using JaltaRix.GUI.DragTextBox;
using JaltaRix.GUI.HtmlLibrary;
using Jalveza.TemplateBuilder.Handlers;
using JaltaRix.GUI.SelectMediaLibraryForm;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.LinkWrapExtensions;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.TextProperties;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Common.LinkHelperExtensions;
using JaltaRix;
using WelveVia.UI;
using WelveVia.Library.FindDocumentService;
using Welralin.Fnd.Base;
using WelveVia.Library.FindDocumentService.Entities;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Documents
{
    /// <summary>
    /// Interaction logic for DocumentsView.xaml
    /// </summary>
    public partial class DocumentsView : UserControl
    {
        public DocumentsView()
        {
            // Loads and connects the elements declared in the matching XAML; named elements stay
            // null until this has run.
            InitializeComponent();
        }
    }
}
