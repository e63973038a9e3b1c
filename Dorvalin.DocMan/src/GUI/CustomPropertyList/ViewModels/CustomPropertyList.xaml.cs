/*
 * Shows the custom properties of the active Word document, Excel workbook or PowerPoint
 * presentation as a name/value list that can be filtered by name and copied to the clipboard.
 * PropListViewModel does all the reading in its constructor, through Office interop, into
 * GridDataModel rows, and for Excel it adds tagged workbook names. The window is built from a
 * finished model. It keeps the full row list and rebinds the list control to filtered subsets as
 * keys are pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Data;
using System.Linq.Expressions;
using Welralin;
using Welralin.Fnd.Library;

using WelralinFndWPF.WPF_Classes;
using WelralinFndWPF.Documents.Viewer;
using Welralin.Fnd.DataAccess;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using DataTable = System.Data.DataTable;
using System.Diagnostics.CodeAnalysis;
using WelralinFndWPF.Globals;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;

namespace Dorvalin.DocMan.GUI.CustomPropertyList.ViewModels
{
    /// <summary>
    /// Interaction logic for CustomPropertyList.xaml
    /// </summary>
    public partial class CustomPropertyList : WelralinWindow
    {
        /// <summary>
        /// Full, unfiltered row list. Filtering always starts from this list, so both narrowing and
        /// widening the filter text work.
        /// </summary>
        private List<PropListViewModel.GridDataModel> doc_Info = new List<PropListViewModel.GridDataModel>();
        public CustomPropertyList(PropListViewModel model)
        {
            InitializeComponent();
            WelralinFndWPF.Styles.AppearanceManager.Sync();
            DocNumber_Lable.Content = model.DocNumber;
            // This holds the same List instance as model.GridData, so the filter sees exactly the
            // rows the view model built.
            doc_Info = model.GridData;
            propertyList.ItemsSource = model.GridData;    
            // Fills the build label from the same registry read that the view model stores in
            // BuildNumber.
            BuildNumber.Content = WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "Unknown", false, false);
        }

        /// <summary>
        /// Rebinds the list to the rows whose Name contains the sender TextBox's text, ignoring
        /// case. For example, "auth" keeps "Author" and "DocAuthor". The selection is cleared first
        /// so no item stays selected from the previous binding. The event source must be a TextBox,
        /// or the cast throws.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            var temp = doc_Info;
            propertyList.UnselectAll();

            propertyList.ItemsSource = temp.Where(x => x.Name.ToLower().Contains(((System.Windows.Controls.TextBox)e.Source).Text.ToLower()));
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            //Select all items for the copy method.
            propertyList.SelectAll();

            // SelectAll acts on the currently bound items, so after filtering only the visible
            // rows are copied.
            CopyListView(propertyList);
        }

        /// <summary>
        /// Writes one "Name&lt;TAB&gt;Val" line per selected item, in SelectedItems order, which
        /// pastes as two columns in a spreadsheet. With nothing selected, an empty string is put on
        /// the clipboard.
        /// </summary>
        public void CopyListView(ListView list)
        {
            var builder = new StringBuilder();
            foreach (PropListViewModel.GridDataModel item in list.SelectedItems)
            {
                builder.AppendLine(item.Name + "\t" + item.Val);
            }

            Clipboard.SetText(builder.ToString());
        }
    }

    public class PropListViewModel : ViewModelBase
    {
        public string BuildNumber { get; set; }

        private readonly object _application;
       private DataTable _dataGridData;
        private IApplicationApi _applicationObject;

        public DataTable DataGridData
        {
            get
            {
                return _dataGridData;
            }
            set
            {
                _dataGridData = value;
                // The expression overload lets the notification name the property without a string
                // literal.
                this.RaisePropertyChanged(() => DataGridData);
            }
        }
        public string DocNumber;

        /// <summary>
        /// Keeps the created API object in _applicationObject. The null-conditional yields null
        /// when there is no current document info, and the constructor then turns that into "N/A".
        /// </summary>
        private string GetDocNumber(object app)
        {
            var api = JaltaRix.Globals.Instance.CreateApplicationApi(app);
            _applicationObject = api;
            return _applicationObject.CurrentDocumentInfo()?.DocNumber;          
        }
        public List<GridDataModel> GridData = new List<GridDataModel>();
        public PropListViewModel(object app)
        {    
            DocNumber = GetDocNumber(app);
            if (string.IsNullOrEmpty(DocNumber))
            {
                DocNumber = "N/A";
            }
            // Must be set before CurrentDocument() below, which branches on this field.
            _application = app;
            BuildNumber = WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "Unknown", false, false);
   
            // When no active document is available the call writes a trace line and the list is
            // left empty.
            if (CurrentDocument() == null)
            {
                return;
            }

            DocumentProperties props = null; ;

            if (_application is Microsoft.Office.Interop.Word.Application)
            {
                var myWordDoc = ((Microsoft.Office.Interop.Word.Application)_application).ActiveDocument;
                props = (DocumentProperties)(myWordDoc.CustomDocumentProperties);
            }
            else if (_application is Microsoft.Office.Interop.Excel.Application)
            {
                var wb = ((Microsoft.Office.Interop.Excel.Application)_application).ActiveWorkbook;
                props = (DocumentProperties)(wb.CustomDocumentProperties);
            }
            else if (_application is Microsoft.Office.Interop.PowerPoint.Application)
            {                
                var presentation = ((Microsoft.Office.Interop.PowerPoint.Application)_application).ActivePresentation;
                props = (DocumentProperties)presentation.CustomDocumentProperties;
            }          


            int count = 0;
            // DocumentProperties is indexed from 1, hence i + 1, while Id counts from 0. With
            // three properties, items 1..3 become rows with Id 0..2.
            for (int i = 0; i < props.Count; i++)
            {              
                GridData.Add(new GridDataModel() { Id = count, Name = props[i + 1].Name.ToString() , Val = props[i + 1].Value.ToString()});
                count++;
            }

           
            // Excel names continue from the current count, so their Ids follow on from the
            // property rows without overlap.
            if (_application is Microsoft.Office.Interop.Excel.Application)
            {
                var wb = ((Microsoft.Office.Interop.Excel.Application)_application).ActiveWorkbook;  
                               
                foreach (Microsoft.Office.Interop.Excel.Name myName in wb.Names)
                {
                   // Only workbook names whose comment contains the "WelralinOAS" tag are listed.
                   // Other names are skipped.
                   if (myName.Comment.Contains("WelralinOAS"))
                   {
                        // A value of the form ="text" loses the leading =" and the trailing quote:
                        // "=\"abc\"" (length 6) gives Substring(2, 3) = "abc". Any other value
                        // loses only the leading "=", so "=Sheet1!$A$1" becomes "Sheet1!$A$1".
                        GridData.Add(new GridDataModel()
                        {
                            Id = count++,
                            Name = myName.Name,
                            Val = myName.Value.StartsWith("=\"") ?  myName.Value.Substring(2, myName.Value.Length - 3) : myName.Value.Substring(1)
                        });
                    }
                    
                }
            }

        }

        /// <summary>
        /// Returns the application object when it has an active document, workbook or presentation.
        /// Otherwise it writes the reason to the trace and returns null. Reading the active item
        /// through interop can throw, so each read is wrapped and an exception counts as "no
        /// document". An application of any other type is returned unchanged.
        /// </summary>
        public object CurrentDocument()
        {
            if (_application is Microsoft.Office.Interop.Word.Application)
            {
                if (_application == null)
                {
                    WelralinDebug.Instance.WriteLine("Word application is null.", WELRALINTraceStatus.WELRALINFramework);
                    return null;

                }

                try
                {
                    var mydoc = ((Microsoft.Office.Interop.Word.Application)_application).ActiveDocument;
                    if (mydoc == null)
                    {
                        WelralinDebug.Instance.WriteLine("Word active document is null.", WELRALINTraceStatus.WELRALINFramework);
                        return null;
                    }
                }
                catch (Exception e)
                {
                    WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.WELRALINFramework);
                    return null;
                }
                return _application;
            }


            if (_application is Microsoft.Office.Interop.Excel.Application)
            {
                if (_application == null)
                {
                    WelralinDebug.Instance.WriteLine("Excel application is null.", WELRALINTraceStatus.WELRALINFramework);
                    return null;

                }

                try
                {
                    var wb = ((Microsoft.Office.Interop.Excel.Application)_application).ActiveWorkbook;
                    if (wb == null)
                    {
                        WelralinDebug.Instance.WriteLine("Excel active document is null.", WELRALINTraceStatus.WELRALINFramework);
                        return null;
                    }
                }
                catch (Exception e)
                {
                    WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.WELRALINFramework);
                    return null;
                }
                return _application;
            }

            if (_application is Microsoft.Office.Interop.PowerPoint.Application)
            {
                if (_application == null)
                {
                    WelralinDebug.Instance.WriteLine("PowerPoint application is null.", WELRALINTraceStatus.WELRALINFramework);
                    return null;

                }

                try
                {
                    var presentation = ((Microsoft.Office.Interop.PowerPoint.Application)_application).ActivePresentation;
                    if (presentation == null)
                    {
                        WelralinDebug.Instance.WriteLine("PowerPoint active document is null.", WELRALINTraceStatus.WELRALINFramework);
                        return null;
                    }
                }
                catch (Exception e)
                {
                    WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.WELRALINFramework);
                    return null;
                }
                return _application;
            }

            return _application;         
        }

        /// <summary>
        /// One list row: a running index, the property or name, and its value as text.
        /// </summary>
        public class GridDataModel
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Val { get; set; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate before the null check, so a handler removed between the check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }


}
