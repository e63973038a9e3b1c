/*
 * Turns an in-memory sequence of objects into a Word mail-merge data source. MergeDataSource reads
 * a merge schema from the sequence's element type and wraps each object as a merge record. It then
 * writes every record as text columns into a new hidden Access .mdb beside the document and opens
 * that file as the document's mail-merge source. When Word's query string later differs from the
 * one captured after opening, the table is queried again and the objects and records are narrowed
 * and reordered to the returned rows, matched by merge id. MergeField links a Word merge field to
 * a schema property by its display name with spaces turned into underscores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using JaltaRix.Welvoro.Annotations;
using JaltaRix.Welvoro.Api;
using static JaltaRix.Events;
using JaltaRix.Helpers.Assertions;
using JaltaRix.Helpers.Collections.Dictionaries;
using JaltaRix.Helpers.Functional;
using JaltaRix.Helpers.Reflection;
using JaltaRix.Helpers.Strings;
using JaltaRix.Helpers.Word;
using JaltaRix.Properties;
using ADOX;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using DataSource = Microsoft.Office.Interop.Word.MailMergeDataSource;

namespace JaltaRix.Welvoro.Impl
{
    /// <summary>
    /// Typed wrapper that hands the base a factory for a MergeDataSource&lt;T&gt;; DataSource casts
    /// the base property back to the typed class.
    /// </summary>
    internal class Merge<T> : Merge,IMerge<T>
    {
        public new MergeDataSource<T> DataSource { get { return (MergeDataSource<T>) base.DataSource; } }
        IMergeDataSource<T> IMerge<T>.DataSource {get {return DataSource;}}

       /// <summary>
       /// The lambda receives the Merge being built (a) and wraps the typed sequence in a
       /// MergeDataSource&lt;T&gt;.
       /// </summary>
       public Merge(Document document, IEnumerable<T> dataSource) : base(document, a => new MergeDataSource<T>(a, dataSource)){}
    }

    public partial class MergeDataSource : IMergeDataSource
    {
        /// <summary>
        /// Holds the name of the saved WdMailMergeMainDocType; DisconnectDocumentFromDatasource
        /// writes it and ApplyDataSource reads it back.
        /// </summary>
        private const string propName = "WelralinMainDocumentType";
        /// <summary>
        /// Full sequence as last applied; _raw may later hold only the rows a changed query
        /// returns, but this keeps every object for id lookup.
        /// </summary>
        private IEnumerable _raw_backup;
        private string _dbpath;
        /// <summary>
        /// Query string Word reports right after opening the .mdb; it is null until
        /// LinkToAccessDatabase finishes.
        /// </summary>
        private string _queryString;

        public Merge Merge { get; private set; }
        IMerge IMergeDataSource.Merge {get {return Merge;}}
        private Application app { get { return Merge.Document.Application; } }
        private Document ad { get { return Merge.Document; } }
        private MailMerge mm { get { return ad.MailMerge; } }
        public DataSource Native { get { return mm.DataSource; } }

        private IEnumerable _raw;

        public MergeDataSource(Merge merge, IEnumerable raw)
        {
            // Merge must be set first because ad, mm and Navigator are all reached through it.
            Merge = merge;
            ApplyDataSource(raw);

            HookUpEvents();
            
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public IEnumerator<IMergeRecord> GetEnumerator()
        {
            // Enumerates the current, possibly query-narrowed records; the assertion fails if no
            // data source was applied.
            return _records.AssertNotNull().GetEnumerator();
        }

        private ReadOnlyCollection<PropertyInfo> _schema;
        private ReadOnlyCollection<IMergeRecord> _records_backup;
        private ReadOnlyCollection<IMergeRecord> _records;

        /// <summary>
        /// Assigning Raw rebuilds the schema, the records and a new .mdb through ApplyDataSource.
        /// </summary>
        public IEnumerable Raw { get { return _raw; } set { ApplyDataSource(value); } }
        public ReadOnlyCollection<PropertyInfo> Schema { get { return _schema; } }
        public ReadOnlyCollection<IMergeRecord> Records { get { return _records; } }

        private void ApplyDataSource(IEnumerable value)
        {
            WelralinDebug.Instance.WriteLine(string.Format(@"Recreating datasource for document ""{0}""...", ad.FullName), WELRALINTraceStatus.Information);
            // Null or empty input fails the assertions; any exception is logged and rethrown, so
            // fields assigned before the failure keep their new values.
            try
            {
                (value != null).AssertTrue();
                value.IsNotEmpty().AssertTrue();
                _raw = _raw_backup = value;

                // The schema comes from the element type found for the sequence's runtime type and
                // must not be empty.
                _schema = value.GetType()
                    .GetEnumerableElement()
                    .AssertNotNull()
                    .MergeSchema()
                    .AssertNotEmpty();

                // Enumerated once, so record positions match the order the sequence yields its
                // items.
                var values = value.Cast<object>().ToArray();
                _records = _records_backup = values.Select(obj => (IMergeRecord)obj.ToMergeRecord()).ToReadOnly();

                // Runs after _schema and _records are set, because LinkToAccessDatabase reads both
                // to build the table.
                LinkToAccessDatabase();
                // Index 0 selects the first record; -1 is used when there are none.
                var new_recNumber = Records.IsEmpty() ? -1 : 0;
                Merge.Navigator.Current = new_recNumber;

                // Restores the main document type stored on disconnect, only when
                // WelralinIsMailMergeDoc parses as true and the stored name is present.
                if (ReadDocumentProperty("WelralinIsMailMergeDoc").StrToBoolF() && !string.IsNullOrEmpty(ReadDocumentProperty(propName)))
                {
                    var mdt = (WdMailMergeMainDocType)Enum.Parse(typeof(WdMailMergeMainDocType), ReadDocumentProperty(propName));
                    ad.MailMerge.MainDocumentType = mdt;
                    ad.Save();
                }
                WelralinDebug.Instance.WriteLine("Success.", WELRALINTraceStatus.Information);
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.ToString(), WELRALINTraceStatus.Error);
                throw;
            }
         
        }

        /// <summary>
        /// Linear search by exact name; returns the value as text, or null when no property
        /// matches.
        /// </summary>
        private string ReadDocumentProperty(string propertyName)
        {
            foreach (DocumentProperty prop in (DocumentProperties)ad.CustomDocumentProperties)
            {
                if (prop.Name == propertyName) return prop.Value.ToString();
            }
            return null;
        }

        private void DisconnectDocumentFromDatasource(Document doc, ref bool cancel)
        {
            // Yes saves, No undoes changes until the document reports saved, Cancel sets cancel
            // and leaves the merge settings untouched.
            if (!doc.Saved)
            {
                var promptText = string.Format("Do you want to save changes to document {0}?", doc.Name);
                var caption = "Microsoft Office Word";
                var result = MessageBox.Show(promptText, caption, MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

                if (result == DialogResult.Yes)
                {
                    doc.EnsureSaved();
                }
                else if (result == DialogResult.No)
                {
                    int i = 0;
                    while (!doc.Saved)
                    {
                        object oUndo = 1;
                        try { doc.Undo(ref oUndo);}
                        catch (Exception) {break;}
                        // Caps the undo loop: the check runs after each Undo, so at most 52 steps
                        // are undone; a throwing Undo also ends it.
                        if (i++ > 50) break;
                    }
                }
                else if (result == DialogResult.Cancel)
                {
                    cancel = true;
                    return;
                }
            }

            // Preview is switched off before the main document type is reset.
            Merge.IsPreviewingResults = false;
            
            if (ReadDocumentProperty("WelralinIsMailMergeDoc").StrToBoolF())
            {
                var props = (DocumentProperties)doc.CustomDocumentProperties;
                // An existing entry is deleted before adding, so the property holds only the
                // current type name.
                foreach (DocumentProperty prop in props)
                {
                    if (prop.Name == propName) prop.Delete();
                }
                props.Add(propName, false, MsoDocProperties.msoPropertyTypeString,
                    doc.MailMerge.MainDocumentType.ToString(), Type.Missing);            
                
            }
            // The document is then marked as not a merge document and saved.
            doc.MailMerge.MainDocumentType = WdMailMergeMainDocType.wdNotAMergeDocument;
            doc.EnsureSaved();
            
        }

        private void RecreateDatasourceIfQueryStringHasChanged(Selection sel)
        {
            string mm_queryString=null;
            // A failure reading Word's query string leaves mm_queryString null.
            try { mm_queryString = mm.DataSource.QueryString.Trim();}
            catch (Exception) {}

            if (_queryString != mm_queryString)
            {
                // While _queryString is null, as during LinkToAccessDatabase, a differing query
                // does not trigger a reload.
                if (_queryString == null) return;
                _queryString = mm_queryString;
                if(_queryString == null) return;

                // Runs Word's new query against the same .mdb the records were written to.
                using (var conn = new OleDbConnection(string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};", _dbpath)))
                {
                    conn.Open();
                    var cmd = conn.CreateCommand();
                    cmd.CommandText = _queryString;

                    var reader = cmd.ExecuteReader();
                    var table = new DataTable();
                    table.Load(reader);

                    var merTypeX = _raw_backup.Cast<object>().AssertFirst().GetType();
                    // Maps each id column name, spaces replaced by underscores, to its property
                    // name.
                    var col2p = merTypeX.MergeIdSchema().ToDictionary(p => p.MergeDisplayName().Replace(" ", "_"), p => p.Name).ToReadOnly();
                    // Builds text such as ["Id" = 7, "Code" = A] from a row; lookups below succeed
                    // only where MergeId() yields this same text, and a row with no match throws
                    // KeyNotFoundException.
                    Func<DataRow, object> id = row =>
                    {
                        var criteria = col2p.Keys.Select(id_col => string.Format(@"""{0}"" = {1}", col2p[id_col], row[id_col])).ToReadOnly();
                        return string.Format("[{0}]", criteria.StringJoin(", "));
                    };

                    // ToDictionary throws if two objects share a merge id.
                    var id2obj = _raw_backup.Cast<object>().ToDictionary(obj => obj.MergeId(),  obj => obj);
                    // Both _raw and _records take the query's row order and subset, while the
                    // backups keep the full sets.
                    _raw = table.Rows.Cast<DataRow>().Select(row => id2obj[id(row)]).ToReadOnly();
                    
                    var id2rec = _records_backup.ToDictionary(rec => rec.MergeId(), rec => rec);
                    _records = table.Rows.Cast<DataRow>().Select(row => id2rec[id(row)]).ToReadOnly();
                }
                // Table fields are rendered again to match the new record set.
                Merge.Fields.RenderTableFields(true);
            }
        }

        private void LinkToAccessDatabase()
        {
            // A never-saved document has an empty Path, so it is saved first to get a folder for
            // the database.
            if (ad.Path.IsNullOrEmpty()) ad.EnsureSaved();

            // A FullName containing HTTP in any case is mapped to a file of the same name in the
            // local checkout folder.
            var path = ad.FullName.ToUpperInvariant().Contains("HTTP") ? Path.Combine(WelralinRegistry.IFSCheckOutFolder(false), ad.Name) : Path.GetFullPath(ad.FullName);
            // For C:\Docs\Letter.docx the root is C:\Docs\Letter, giving candidates from
            // C:\Docs\Letter_datasource_v01.mdb upward.
            var root_of_db_path = path.Slice(0, path.LastIndexOf("."));
            var possibilities = 1.UpTo(99).Select(i => root_of_db_path + "_datasource_v" + i.ToString("00") + ".mdb").ToReadOnly();
            // Takes the first candidate that is absent or deletable; one locked by an IOException,
            // say v01 still open, is skipped for v02. The assertion fails if none qualify.
            _dbpath = possibilities.AssertFirst(name =>
            {
                if (File.Exists(name))
                {
                    try
                    {
                        File.Delete(name);
                    }
                    catch (IOException)
                    {
                        return false;
                    }
                }
                return true;
            });
            var connectionString = string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};", _dbpath);
            // ADOX creates an empty database file for the ACE provider.
            var cat = new Catalog();
            cat.Create(connectionString);

            using (var conn = new OleDbConnection(connectionString))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                // Every column is TEXT and named by display name with underscores, the same form
                // MergeField and the id lookup use.
                cmd.CommandText = string.Format("CREATE TABLE foo ({0})", _schema.Select(pi => string.Format("[{0}] TEXT", pi.MergeDisplayName().Replace(" ", "_"))).StringJoin());
                cmd.ExecuteNonQuery();

                // One parameterized insert per record; positional ? parameters are bound in schema
                // order.
                this.ForEach((rec, i) =>
                {
                    var insertCommand = conn.CreateCommand();
                    insertCommand.CommandText = string.Format("INSERT INTO foo ({0}) VALUES ({1})",
                        _schema.Select(pi => string.Format("[{0}]", pi.MergeDisplayName().Replace(" ", "_"))).StringJoin(),
                        _schema.Select(pi => "?").StringJoin());
                    foreach (var field in _schema)
                    {
                        // A property with no scalar value is written as the resource text
                        // formatted with its table's row count; null becomes an empty string.
                        var fieldValue = rec.Fields.ContainsKey(field)
                            ? rec.Fields[field]
                            : string.Format(Resources.dataSource_X_Records, rec.Tables[field].Count());
                        insertCommand.Parameters.AddWithValue("?", fieldValue ?? string.Empty);
                    }
                    insertCommand.ExecuteNonQuery();
                });
                File.SetAttributes(_dbpath, FileAttributes.Hidden|FileAttributes.System);
            }
            // Cleared so RecreateDatasourceIfQueryStringHasChanged skips reloads while Word opens
            // the file.
            _queryString = null;
            var mt = Type.Missing;
            // Type.Missing fills every optional argument of OpenDataSource.
            mm.OpenDataSource(_dbpath, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt, ref mt);
            _queryString = mm.DataSource.QueryString;
        }

        private void EvictSelectedRecordsCache(Selection sel)
        {
            // Clears the cache so the next SelectedRecords read walks the navigator again.
            _cachedSelectedrecords = null;
        }

        private ReadOnlyCollection<IMergeRecord> _cachedSelectedrecords;

        /// <summary>
        /// Computed on first read and reused until EvictSelectedRecordsCache clears it.
        /// </summary>
        public ReadOnlyCollection<IMergeRecord> SelectedRecords
        {
            get
            {
                var a = _cachedSelectedrecords ?? SelectedRecordsImpl.ToReadOnly();
                _cachedSelectedrecords = a;
                return a;
            }
        }

        /// <summary>
        /// Navigator and preview changes happen only while this iterator is enumerated; finally
        /// restores both when enumeration ends or is disposed.
        /// </summary>
        private IEnumerable<IMergeRecord> SelectedRecordsImpl
        {
            get
            {
                var savedRecord = Merge.Navigator.Current;
                var savedPreviewingFlag = Merge.IsPreviewingResults;
                try
                {
                    Merge.IsPreviewingResults = false;
                    Merge.Navigator.GoToFirst();
                    var savedRecordNumber = int.MinValue;

                    // Stops when GoToNext leaves Current unchanged: for indices 0, 1, 2 it yields
                    // 0, 1 and 2, then stays on 2 and exits.
                    while (savedRecordNumber != Merge.Navigator.Current)
                    {
                        savedRecordNumber = Merge.Navigator.Current;
                        yield return Records[savedRecordNumber];
                        Merge.Navigator.GoToNext();
                    }
                }
                finally
                {
                    Merge.IsPreviewingResults = savedPreviewingFlag;
                    Merge.Navigator.Current = savedRecord;
                }
            }
        }
    }

    internal class MergeDataSource<T> : MergeDataSource, IMergeDataSource<T>
    {
        public MergeDataSource(Merge merge, IEnumerable<T> raw) : base(merge, raw){}
        
        public new IMerge<T> Merge { get { return (IMerge<T>) base.Merge; } }
        /// <summary>
        /// Setter only; assigning re-applies the data source through the base Raw.
        /// </summary>
        public new IEnumerable<T> Raw { set { base.Raw = value; } }
    }

    public class MergeField : IMergeField
    {
        public Merge Merge { get; private set; }
        IMerge IMergeField.Merge {get {return Merge;}}
        private Application app { get { return Merge.Document.Application; } }
        private Document ad { get { return Merge.Document; } }
        private MailMerge mm { get { return Merge.Document.MailMerge; } }
        public MergeField(MergeFields mergeFields, MailMergeField nativeField)
        {
            Merge = mergeFields.Merge;
            _nativeField = nativeField;

            // Field code " MERGEFIELD First_Name " gives First_Name; without a match fieldName is
            // null and Schema stays null.
            var fieldName = RegexHelper.Extract(Range.Text, @"^(\s)*MERGEFIELD\s*(?<name>.*?)\s*$");
            
            if (fieldName != null)
            {
                fieldName = fieldName.Unquote();
                // Matches the unquoted name to one schema property; no match leaves Schema null,
                // and more than one fails the assertion.
                Schema = Merge.DataSource.Schema.AssertSingleOrDefault(p => p.MergeDisplayName().Replace(" ", "_") == fieldName);
            }
        }

        private readonly MailMergeField _nativeField;
        public MailMergeField Native { get { return _nativeField; } }
        public void Delete() { _nativeField.Delete(); }
        public Range Range { get { return _nativeField.Code; } }
        public PropertyInfo Schema { get; private set; }
    }
}
