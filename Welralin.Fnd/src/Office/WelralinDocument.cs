using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace Welralin.Fnd.Office
{
    /// <summary>
    /// Reads custom document properties of a Word document, Excel workbook or PowerPoint presentation.
    /// A null document stands for the application's active one.
    /// </summary>
    public class WelralinDocumentBase
    {
        protected readonly object _application;

        public WelralinDocumentBase(object application) => _application = application;

        /// <summary>The value of a custom property as text; an empty string when the document has none.</summary>
        public string GetCustomProperty(object doc, string name) => ReadCustomDocumentProperty(doc, name) ?? string.Empty;

        /// <summary>The value of a custom property as text; null when the document has none.</summary>
        public string ReadCustomDocumentProperty(object doc, string name)
        {
            object value = FindProperty(CustomProperties(doc), name)?.Value;
            return value == null ? null : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        protected object Document(object doc)
        {
            if (doc != null)
                return doc;
            switch (_application)
            {
                case Word._Application word: return word.ActiveDocument;
                case Excel._Application excel: return excel.ActiveWorkbook;
                case PowerPoint._Application powerPoint: return powerPoint.ActivePresentation;
                default: return null;
            }
        }

        protected DocumentProperties CustomProperties(object doc)
        {
            switch (Document(doc))
            {
                case Word._Document word: return (DocumentProperties)word.CustomDocumentProperties;
                case Excel._Workbook excel: return (DocumentProperties)excel.CustomDocumentProperties;
                case PowerPoint._Presentation powerPoint: return (DocumentProperties)powerPoint.CustomDocumentProperties;
                default: return null;
            }
        }

        protected DocumentProperties BuiltInProperties(object doc)
        {
            switch (Document(doc))
            {
                case Word.Document word: return (DocumentProperties)word.BuiltInDocumentProperties;
                case Excel._Workbook excel: return (DocumentProperties)excel.BuiltinDocumentProperties;
                case PowerPoint._Presentation powerPoint: return (DocumentProperties)powerPoint.BuiltInDocumentProperties;
                default: return null;
            }
        }

        protected static DocumentProperty FindProperty(DocumentProperties properties, string name) =>
            properties?.Cast<DocumentProperty>().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Writes the framework's properties into a document: custom properties (typed by their value or
    /// by WELRALINDocPropType), built-in properties, query rows as properties, and the field codes that show them.
    /// </summary>
    public class WelralinDocument : WelralinDocumentBase
    {
        public WelralinDocument(object application) : base(application) { }

        public void SetCustomProperty(ref object doc, string name, object value) => WriteCustomProperty(doc, name, value, TypeOf(value));

        /// <summary>Writes the value as the given type; a date or number given as text is read in the invariant culture.</summary>
        public void SetCustomProperty(ref object doc, string name, object value, WELRALINDocPropType type)
        {
            if (type == WELRALINDocPropType.Date)
                WriteCustomProperty(doc, name, Convert.ToDateTime(value, CultureInfo.InvariantCulture), MsoDocProperties.msoPropertyTypeDate);
            else if (type == WELRALINDocPropType.Number)
                WriteCustomProperty(doc, name, Convert.ToDouble(value, CultureInfo.InvariantCulture), MsoDocProperties.msoPropertyTypeNumber);
            else
                WriteCustomProperty(doc, name, value, MsoDocProperties.msoPropertyTypeString);
        }

        /// <summary>Writes the property into the document and into the framework's collection.</summary>
        public void SetCustomProperty(ref object doc, string name, object value, ref WelralinDocumentProperties docProp)
        {
            SetCustomProperty(ref doc, name, value);
            UpdateWelralinProperty(ref docProp, new WelralinDocProperty(name, value, TypeOf(value) == MsoDocProperties.msoPropertyTypeDate ? WELRALINDocPropType.Date : WELRALINDocPropType.Text, true, true));
        }

        public void AddCustomProperty(ref object doc, string name, object value) => SetCustomProperty(ref doc, name, value);

        public void AddCustomProperty(ref object doc, string name, object value, WELRALINDocPropType type) => SetCustomProperty(ref doc, name, value, type);

        public void DeleteCustomProperty(ref object doc, string name) => FindProperty(CustomProperties(doc), name)?.Delete();

        public void SetBuiltInProperty(ref object doc, string name, object value)
        {
            DocumentProperty property = FindProperty(BuiltInProperties(doc), name);
            if (property != null)
                property.Value = value ?? string.Empty;
        }

        /// <summary>
        /// Writes the first row of a query as properties named by its columns; with no row the
        /// properties are emptied, so that no value of an earlier lookup stays behind.
        /// </summary>
        public void AddCustomPropertyColl(ref object doc, DataTable table, ref WelralinDocumentProperties docProp)
        {
            if (table == null)
                return;
            DataRow row = table.Rows.Count > 0 ? table.Rows[0] : null;
            foreach (DataColumn column in table.Columns)
                SetCustomProperty(ref doc, column.ColumnName, row == null || row.IsNull(column) ? string.Empty : row[column], ref docProp);
        }

        /// <summary>Writes every approval step: each column of row n becomes the property COLUMN_n.</summary>
        public void AddApprovalPropertyColl(ref object doc, DataTable table, ref WelralinDocumentProperties docProp)
        {
            if (table == null)
                return;
            for (int i = 0; i < table.Rows.Count; i++)
                foreach (DataColumn column in table.Columns)
                    SetCustomProperty(ref doc, $"{column.ColumnName}_{i + 1}", table.Rows[i].IsNull(column) ? string.Empty : table.Rows[i][column], ref docProp);
        }

        /// <summary>Adds the first row of the extended metadata to the framework's collection (not to the document).</summary>
        public void SetMetadataExt(ref WelralinDocPropertyCol properties, DataTable table)
        {
            if (table == null || table.Rows.Count == 0)
                return;
            var docProp = new WelralinDocumentProperties { PropertyCollection = properties };
            foreach (DataColumn column in table.Columns)
                UpdateWelralinProperty(ref docProp, new WelralinDocProperty(column.ColumnName, table.Rows[0].IsNull(column) ? string.Empty : table.Rows[0][column], WELRALINDocPropType.Text, false));
        }

        /// <summary>Replaces the property of the same name in the collection, or adds it.</summary>
        public void UpdateWelralinProperty(ref WelralinDocumentProperties docProp, WelralinDocProperty property)
        {
            if (docProp == null)
                docProp = new WelralinDocumentProperties();
            WelralinDocProperty existing = docProp.PropertyCollection.Item(property.Name);
            if (existing == null)
            {
                docProp.PropertyCollection.Add(property);
                return;
            }
            existing.Value = property.Value;
            existing.Type = property.Type;
            existing.Updated = property.Updated;
            existing.Linked = property.Linked;
        }

        /// <summary>Updates the fields of a Word document, its headers and footers included, so DOCPROPERTY fields show the new values.</summary>
        public void UpdateDocFieldCodes(object doc)
        {
            if (!(Document(doc) is Word.Document word))
                return;
            word.Fields.Update();
            foreach (Word.Section section in word.Sections)
                foreach (Word.WdHeaderFooterIndex index in new[] { Word.WdHeaderFooterIndex.wdHeaderFooterPrimary, Word.WdHeaderFooterIndex.wdHeaderFooterFirstPage })
                {
                    section.Headers[index].Range.Fields.Update();
                    section.Footers[index].Range.Fields.Update();
                }
        }

        /// <summary>Records a fetched document under Documents\CLASS-NO-SHEET-REV (ClearIFSDocumentRegkey removes it).</summary>
        public void CreateIfsDocumentRegkey(WelralinDocumentInfo doc)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey($@"{WelralinRegistry.Root}\Documents\{doc.Class}-{doc.No}-{doc.Sheet}-{doc.Rev}"))
            {
                key.SetValue("LocalPath", doc.LocalPath ?? string.Empty);
                key.SetValue("LocalFileName", doc.LocalFileName ?? string.Empty);
                key.SetValue("FileExt", doc.FileExt ?? string.Empty);
            }
        }

        private void WriteCustomProperty(object doc, string name, object value, MsoDocProperties type)
        {
            DocumentProperties properties = CustomProperties(doc);
            if (properties == null)
                return;
            value = type == MsoDocProperties.msoPropertyTypeString ? Convert.ToString(value ?? string.Empty, CultureInfo.CurrentCulture) : value;
            DocumentProperty property = FindProperty(properties, name);
            // A property keeps its type in the document, so one of another type is replaced.
            if (property != null && property.Type != type)
            {
                property.Delete();
                property = null;
            }
            if (property == null)
                properties.Add(name, false, type, value);
            else
                property.Value = value;
        }

        private static MsoDocProperties TypeOf(object value)
        {
            switch (value)
            {
                case DateTime _: return MsoDocProperties.msoPropertyTypeDate;
                case bool _: return MsoDocProperties.msoPropertyTypeBoolean;
                case int _: case long _: case short _: return MsoDocProperties.msoPropertyTypeNumber;
                case double _: case float _: case decimal _: return MsoDocProperties.msoPropertyTypeFloat;
                default: return MsoDocProperties.msoPropertyTypeString;
            }
        }
    }
}
