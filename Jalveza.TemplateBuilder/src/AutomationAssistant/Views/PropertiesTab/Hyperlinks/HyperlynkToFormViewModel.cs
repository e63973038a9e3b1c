/*
 * Holds the text and URL of a form hyperlink and inserts that link into the active host document
 * when the user drags it there. The drag state follows Url alone: Url sets IsEmpty, and IsEmpty
 * sets IsDragable. PreDrag raises the document's drag flag and, for Excel, turns alerts off.
 * PostDrag then reads the document and cursor coordinates, clears the flag, and adds the hyperlink
 * only if the cursor is over a document that is not read-only. Clear empties Url, which also turns
 * dragging off.
 */
using System;
using System.Linq.Expressions;
using WelralinFndWPF.Infrastructure;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Common.LinkHelperExtensions;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.LinkWrapExtensions;
using JaltaRix.GUI;
using Jalveza.TemplateBuilder.Services;
using WelveVia.Library.FindDocumentService;
using Welralin.Fnd.Base;
using JaltaRix.ApplicationAPI;
using static JaltaRix.Globals;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Hyperlinks
{
    /// <summary>
    /// View model for dragging a form hyperlink into the document. The link can be dragged only
    /// while Url is non-empty.
    /// </summary>
    public class HyperlynkToFormViewModel : ViewModelBase, IDragable
    {
        private bool _isDragable;
        private bool _isDragging;
        private bool _isDynamic;
        private bool _isEmpty;
        private string _text;
        private string _url;
        /// <summary>
        /// Taken from the global instance when the object is created, and used for every host call
        /// in PreDrag and PostDrag.
        /// </summary>
        private readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;

        public string Url
        {
            get { return _url; }
            set
            {
                // Setting Url to its current value raises no change and leaves IsEmpty and
                // IsDragable alone.
                if (_url != value)
                {
                    _url = value;
                    RaisePropertyChanged(() => Url);
                    // Setting Url updates IsEmpty, and IsEmpty updates IsDragable, so Url is the
                    // single source for the drag state.
                    IsEmpty = string.IsNullOrEmpty(Url);
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                return _isEmpty;
            }
            set
            {
                if (_isEmpty != value)
                {
                    _isEmpty = value;
                    RaisePropertyChanged(() => IsEmpty);
                    // Every change to IsEmpty sets IsDragable to its inverse, so the two stay
                    // opposite after each change.
                    IsDragable = !IsEmpty;
                }
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    // Text is only the visible label of the inserted link, so changing it has no
                    // effect on whether the link can be dragged.
                    RaisePropertyChanged(() => Text);
                }
            }
        }

        public bool IsDynamic
        {
            get { return _isDynamic; }
            set
            {
                if (_isDynamic != value)
                {
                    _isDynamic = value;
                    // IsDynamic is not used for display here; it is passed as the last argument of
                    // AddHyperLink when the link is dropped.
                    RaisePropertyChanged(() => IsDynamic);
                }
            }
        }

        public bool IsDragable
        {
            get { return _isDragable; }
            set
            {
                if (_isDragable != value)
                {
                    _isDragable = value;
                    RaisePropertyChanged(() => IsDragable);
                }
            }
        }

        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                if (_isDragging != value)
                {
                    _isDragging = value;
                    RaisePropertyChanged(() => IsDragging);
                }
            }
        }

        public void PreDrag()
        {
            // The flag stays set until PostDrag clears it, after the coordinates have been read.
            _applicationObject.CurrentDocumentInfo().DragDropFlag = true;
            if (_applicationObject is ExcelApi)
                ((Microsoft.Office.Interop.Excel.Application)_applicationObject.Application()).DisplayAlerts = false;
        }

        /// <summary>
        /// Same drop sequence as the documents tab, but with caller-chosen text and the dynamic
        /// flag.
        /// </summary>
        public void PostDrag()
        {
            try
            {
                _applicationObject.CurrentDocumentInfo().DragDropFlag = true;

                if (_applicationObject is ExcelApi)
                    ((Microsoft.Office.Interop.Excel.Application)_applicationObject.Application()).DisplayAlerts = false;

                // Alerts are switched off and then straight back on, so Excel has alerts on again
                // whatever PreDrag left behind.
                if (_applicationObject is ExcelApi)
                    ((Microsoft.Office.Interop.Excel.Application)_applicationObject.Application()).DisplayAlerts = true;

                double documentLeft, documentRight, documentTop, documentBottom, cursorX, cursorY;

                // The out arguments come in the order left, top, right, bottom, then cursor X and
                // Y, not in the order they were declared.
                DocumentCoordinatesService.GetDocumentAndCursorCoordinates(out documentLeft, out documentTop,
                    out documentRight, out documentBottom, out cursorX, out cursorY);

                // The flag is cleared before the hyperlink is added, so the insert runs with it
                // off.
                _applicationObject.CurrentDocumentInfo().DragDropFlag = false;

                if (DocumentCoordinatesService.IsOnDocument(documentLeft, documentTop, documentRight, documentBottom,
                        cursorX, cursorY)
                        && !_applicationObject.CurrentDocumentInfo().IsReadOnly)
                {
                    // URLs ending in "_EXTERNAL" get the empty tooltip resource instead of the
                    // standard one.
                    string toolTip = Url.EndsWith("_EXTERNAL")? Jalveza.TemplateBuilder.Properties.Resources.lnkToolTipsEmpty : Jalveza.TemplateBuilder.Properties.Resources.lnkToolTips; 
                    _applicationObject.AddHyperLink(Text, Url, toolTip, IsDynamic);

                    // The simulated click runs only after a link was inserted, and never for PDF
                    // documents.
                    if (!(_applicationObject is PdfApi))
                        SendInputSimulator.MouseLeftClick();
                }
            }
            catch (Exception e)
            {
                // Exceptions are written to the debug log and not rethrown, so a failed drop never
                // reaches the caller.
                WelralinDebug.Instance.WriteLine("Drag-drop property exception: " + e);
            }    
        }

        /// <summary>
        /// Clearing Url also turns dragging off, through IsEmpty.
        /// </summary>
        public void Clear()
        {
            // An empty string counts as empty in the same way as null, so IsEmpty becomes true and
            // IsDragable false.
            Url = string.Empty;
        }
    }
}
