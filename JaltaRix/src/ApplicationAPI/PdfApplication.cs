/*
 * Holds one PDF in memory as its raw bytes and lets the add-in change its document properties and
 * form field values before writing it back with iTextSharp. OpenFile loads the bytes, turns every
 * non-standard Info entry into a string property and reads the attached query. Callers then change
 * properties through CustomProperties and stage field values with MapPropertiesToFields or
 * MapPropertyToField. SaveFile stamps both into the stored bytes and writes the file. CloseFile
 * drops the bytes that IsOpened tests, so SaveFile throws until the next OpenFile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;
using JaltaRix.Helpers;
using Welralin.Fnd.Base;

namespace JaltaRix.ApplicationAPI
{
    /// <summary>
    /// The PDF host: one open PDF file whose document properties are kept in the file's Info dictionary,
    /// whose form fields show those properties, and which may carry its Get Info query as the attachment sql.txt.
    /// </summary>
    public class PdfApplication
    {
        /// <summary>
        /// Staged form field values, keyed by property name regardless of case. They reach the PDF
        /// only on save, and only for fields the PDF has.
        /// </summary>
        private readonly Dictionary<string, string> _fieldValues = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The whole file as last opened or saved; null means no file is open.
        /// </summary>
        private byte[] _content;

        public event EventHandler<FileEventArgs> FileNameChanged;

        public string Version => "1.0";
        public string FileName { get; private set; }
        public bool IsOpened => _content != null;
        public object Document => IsOpened ? this : null;
        public IntPtr MainWindowHandle => Process.GetCurrentProcess().MainWindowHandle;
        public PdfPropertiesProvider CustomProperties { get; private set; } = new PdfPropertiesProvider();
        public bool ShownFieldCodes { get; set; }
        public string SqlQuery { get; private set; } = string.Empty;
        public bool IsMouseOnPage { get; set; }

        /// <summary>The picture drawn into the SIGNATURE field when the file is saved; null for none.</summary>
        public string SignatureImage { get; set; }

        public void OpenFile(string fileName)
        {
            _content = File.ReadAllBytes(fileName);
            FileName = fileName;
            _fieldValues.Clear();
            // Properties and staged fields of a previously open file are discarded before the new
            // Info dictionary is read.
            CustomProperties.Properties.CustomProperties.Clear();
            var reader = new PdfReader(_content);
            try
            {
                // Standard Info keys are skipped, so only the document's own entries become
                // properties, all typed as strings.
                foreach (var entry in reader.Info.Where(e => !StandardInfoKeys.Contains(e.Key)))
                    CustomProperties.Properties.CustomProperties.Add(new PdfCustomProperty { Name = entry.Key, Value = entry.Value, Type = WELRALINDocPropType.String });
                // A PDF without an attached sql.txt gets an empty query rather than null.
                SqlQuery = ReadAttachment(reader, "sql.txt") ?? string.Empty;
            }
            finally { reader.Close(); }
            // The event is raised only after the bytes, properties and query are all loaded.
            FileNameChanged?.Invoke(this, new FileEventArgs(fileName));
        }

        public void SaveFile() => SaveFile(FileName);

        /// <summary>Writes the properties into the Info dictionary and the mapped values into the form fields.</summary>
        public void SaveFile(string fileName)
        {
            if (!IsOpened) throw new InvalidOperationException("No PDF file is open");
            var reader = new PdfReader(_content);
            using (var output = new MemoryStream())
            {
                // The stamper works from _content, the bytes of the last open or save, not from
                // the file on disk.
                var stamper = new PdfStamper(reader, output);
                var info = reader.Info;
                // Properties are written over the existing Info entries, so the standard keys and
                // entries without a matching property keep their old values.
                foreach (var property in CustomProperties.Properties.CustomProperties)
                    info[property.Name] = Convert.ToString(property.Value);
                stamper.MoreInfo = info;
                // Staged values for names that are not form fields in this PDF are skipped.
                foreach (var field in _fieldValues.Where(f => stamper.AcroFields.Fields.ContainsKey(f.Key)))
                    stamper.AcroFields.SetField(field.Key, field.Value);
                // Without a signature picture no position is looked up. Otherwise the first entry
                // is the page, and the next four are the lower-left and upper-right corners of the
                // SIGNATURE field.
                float[] place = SignatureImage == null ? null : stamper.AcroFields.GetFieldPositions("SIGNATURE");
                if (place != null && place.Length >= 5)
                {
                    var image = iTextSharp.text.Image.GetInstance(SignatureImage);
                    // The picture is scaled to fit the field's box and placed at its lower-left
                    // corner. A field on page 1 from (100, 50) to (300, 110) gets the picture
                    // fitted into 200 by 60 points at (100, 50).
                    image.ScaleToFit(place[3] - place[1], place[4] - place[2]);
                    image.SetAbsolutePosition(place[1], place[2]);
                    // The over-content layer puts the picture above the page's existing content.
                    stamper.GetOverContent((int)place[0]).AddImage(image);
                }
                // The stamper must be closed before ToArray, because the stamped PDF is complete
                // in the stream only once it has been closed.
                stamper.Close();
                reader.Close();
                // The stamped bytes replace _content, so the next save starts from this result.
                _content = output.ToArray();
            }
            File.WriteAllBytes(fileName, _content);
            // FileNameChanged fires only when the file was saved under a new name, which then
            // becomes the current one.
            if (fileName != FileName)
            {
                FileName = fileName;
                FileNameChanged?.Invoke(this, new FileEventArgs(fileName));
            }
        }

        public void CloseFile()
        {
            _content = null;
            FileName = null;
            SqlQuery = string.Empty;
            _fieldValues.Clear();
            CustomProperties = new PdfPropertiesProvider(); // the closed file's properties stay with whoever took them
        }

        /// <summary>Removes the document properties; without all, the ones that identify the document stay.</summary>
        public void DeleteProperties(bool all)
        {
            // Unless all is true, a property is kept when IndexOf finds its name in the exclude
            // list, case ignored.
            CustomProperties.Properties.CustomProperties.RemoveAll(p => all || Globals.PropertiesExcludeList.IndexOf(p.Name, StringComparison.OrdinalIgnoreCase) < 0);
        }

        public void MapPropertiesToFields()
        {
            foreach (var property in CustomProperties.Properties.CustomProperties)
                _fieldValues[property.Name] = ShownFieldCodes ? "{" + property.Name + "}" : Convert.ToString(property.Value);
        }

        public void MapPropertyToField(WelralinDocProperty property)
        {
            // The property is stored, replacing a same-named one, before its field value is
            // staged.
            CustomProperties.Properties.Set(property, true);
            _fieldValues[property.Name] = ShownFieldCodes ? "{" + property.Name + "}" : Convert.ToString(property.Value);
        }

        /// <summary>
        /// The standard keys of a PDF Info dictionary, which OpenFile leaves out of the custom
        /// properties.
        /// </summary>
        private static readonly HashSet<string> StandardInfoKeys = new HashSet<string> { "Title", "Author", "Subject", "Keywords", "Creator", "Producer", "CreationDate", "ModDate", "Trapped" };

        /// <summary>
        /// Follows the catalog's Names dictionary to EmbeddedFiles and walks its Names array, which
        /// alternates a name and a file specification. It returns null when any step is missing or
        /// when no specification's F name matches, case ignored.
        /// </summary>
        private static string ReadAttachment(PdfReader reader, string name)
        {
            var names = PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Names)) as PdfDictionary;
            var embedded = names == null ? null : PdfReader.GetPdfObject(names.Get(PdfName.Embeddedfiles)) as PdfDictionary;
            var list = embedded == null ? null : PdfReader.GetPdfObject(embedded.Get(PdfName.Names)) as PdfArray;
            if (list == null) return null;
            // The loop steps by two and stops before an unpaired last entry, so the specification
            // is always read at i + 1.
            for (int i = 0; i + 1 < list.ArrayList.Count; i += 2)
            {
                var spec = PdfReader.GetPdfObject(list.ArrayList[i + 1]) as PdfDictionary;
                var fileName = spec == null ? null : PdfReader.GetPdfObject(spec.Get(PdfName.F)) as PdfString;
                if (fileName == null || !string.Equals(fileName.ToUnicodeString(), name, StringComparison.OrdinalIgnoreCase)) continue;
                var ef = PdfReader.GetPdfObject(spec.Get(new PdfName("EF"))) as PdfDictionary;
                // The file's bytes sit in the F stream of the specification's EF dictionary and
                // are decoded as UTF-8.
                if (ef != null && PdfReader.GetPdfObject(ef.Get(PdfName.F)) is PrStream stream)
                    return Encoding.UTF8.GetString(PdfReader.GetStreamBytes(stream));
            }
            return null;
        }
    }

    public class PdfPropertiesProvider
    {
        public PdfCustomProperties Properties { get; } = new PdfCustomProperties();
    }

    public class PdfCustomProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public WELRALINDocPropType Type { get; set; }
    }

    /// <summary>The document properties of the open PDF.</summary>
    public class PdfCustomProperties
    {
        public List<PdfCustomProperty> CustomProperties { get; } = new List<PdfCustomProperty>();

        public T Get<T>(string name)
        {
            // Names match regardless of case; a missing property or a null value gives default(T).
            var property = CustomProperties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (property?.Value == null) return default;
            // A value that is not already a T is converted, so a stored string 5 read as int gives
            // 5. Text that cannot be converted makes Convert.ChangeType throw.
            return property.Value is T t ? t : (T)Convert.ChangeType(property.Value, typeof(T));
        }

        public void Set(string name, object value, WELRALINDocPropType type)
        {
            var property = CustomProperties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            // A new property takes the given name. An existing one keeps its original spelling and
            // only gets the new value and type.
            if (property == null) CustomProperties.Add(property = new PdfCustomProperty { Name = name });
            property.Value = value;
            property.Type = type;
        }

        public void Set(WelralinDocProperty property, bool overwrite)
        {
            // Without overwrite, an existing property of the same name, in any case, keeps its
            // value.
            if (overwrite || CustomProperties.All(p => !string.Equals(p.Name, property.Name, StringComparison.OrdinalIgnoreCase)))
                Set(property.Name, property.Value, property.Type);
        }

        /// <summary>The columns of the first row become properties.</summary>
        public void Set(DataTable table)
        {
            if (table == null || table.Rows.Count == 0) return;
            foreach (DataColumn column in table.Columns)
                Set(column.ColumnName, table.Rows[0][column] == DBNull.Value ? string.Empty : table.Rows[0][column], WELRALINDocPropType.String);
        }
    }
}
