/*
 * Holds the document and attachment metadata for one mail entry, either empty or read from a
 * database row, and builds display strings and a document id table from it.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace JaltaRix
{
    public class MailItemProperties
    {
        private int _connectionsNumber;

        /// <summary>
        /// Only some properties are set to empty here; DocClass, DocRevision, DocSheet, DocType,
        /// DocState and UserFileName stay null.
        /// </summary>
        public MailItemProperties()
        {
            EntryId = string.Empty;
            FileName = string.Empty;
            FormatDescription = string.Empty;
            ClassDescription = string.Empty;
            DocNumber = string.Empty;
            Title = string.Empty;
            FileExtension = string.Empty;
            UserCheckedIn = string.Empty;
            DateTimeCheckedIn = string.Empty;
            DocFormat = string.Empty;
        }

        /// <summary>
        /// The direct casts need those columns to hold strings, so a DBNull value throws
        /// InvalidCastException. Format_Description, Class_description and USER_FILE_NAME are read
        /// only if the table has them; otherwise the first two stay null and UserFileName is set to
        /// null.
        /// </summary>
        public MailItemProperties(System.Data.DataRow row)
        {
            EntryId = (string)row["ENTRY_ID"];
            FileName = (string)row["ATTACH_NAME"];
            if (row.Table.Columns.Contains("Format_Description"))
            {
                FormatDescription = (string)row["Format_Description"];
            }
            if (row.Table.Columns.Contains("Class_description"))
            {
                ClassDescription = (string)row["Class_description"];
            }
            DocNumber = (string)row["DOC_NO"];
            DocClass = (string)row["DOC_CLASS"];
            DocRevision = (string)row["DOC_REV"];
            DocSheet = (string)row["DOC_SHEET"];
            DocState = (string)row["STATE"];
            DocType = (string)row["DOC_TYPE"];
            Title = (string)row["DOC_TITLE"];
            FileExtension = (string)row["FILE_EXTENSION"];
            UserCheckedIn = (string) row["CHECKED_IN_BY"];
            // Written in invariant culture only when the value is a DateTime, otherwise empty.
            DateTimeCheckedIn = row["CHECKED_IN_DATE"] is DateTime
                ? ((DateTime) row["CHECKED_IN_DATE"]).ToString(CultureInfo.InvariantCulture)
                : string.Empty;
            // TryParse leaves the count at 0 when the text is not a number.
            int.TryParse(row["CONNECTIONS_NUMBER"].ToString(), out _connectionsNumber);
            DocFormat = (string)row["FORMAT_SIZE"];
            UserFileName = row.Table.Columns.Contains("USER_FILE_NAME") ? (string)row["USER_FILE_NAME"] : null;
        }

        public string EntryId { get; set; }

        public string FileName { get; set; }
        public string FormatDescription { get; set; }
        public string ClassDescription { get; set; }
        public string DocNumber { get; set; }
        public string DocClass { get; set; }
        public string DocRevision { get; set; }
        public string DocSheet { get; set; }
        public string DocType { get; set; }
        public string DocState { get; set; }
        public string Title { get; set; }
        public string FileExtension { get; set; }
        public string DocNumberAndRevision => $"{DocNumber} - {DocRevision}";
        public string UserFileName { get; set; }
        public string UserCheckedIn { get; set; }
        public string DateTimeCheckedIn { get; set; }

        public int ConnectionsNumber
        {
            get => _connectionsNumber;
            set => _connectionsNumber = value;
        }

        /// <summary>
        /// Joins format and description with " - "; "PDF" and "Portable" give "PDF - Portable", and
        /// a description alone gives " - Portable" with the separator still in front.
        /// </summary>
        public string FormatWithDescription
        {
            get
            {
                var str = new StringBuilder();
                if (!string.IsNullOrEmpty(DocFormat))
                {
                    str.Append(DocFormat);
                }
                if (!string.IsNullOrEmpty(FormatDescription))
                {
                    str.Append(" - ");
                    str.Append(FormatDescription);
                }
                return str.ToString();
            }
        }

        /// <summary>
        /// Same joining as FormatWithDescription, for the document class and its description.
        /// </summary>
        public string DocClassWithDescription
        {
            get
            {
                var str = new StringBuilder();
                if (!string.IsNullOrEmpty(DocClass))
                {
                    str.Append(DocClass);
                }
                if (!string.IsNullOrEmpty(ClassDescription))
                {
                    str.Append(" - ");
                    str.Append(ClassDescription);
                }
                return str.ToString();
            }
        }

        public string DocFormat { get; set; }

        /// <summary>
        /// Builds a new table on each call holding the four values that identify a document.
        /// </summary>
        public Hashtable DocIdProperties()
        {
            return new Hashtable
            {
                {"Welralin_DocClass", DocClass},
                {"Welralin_DocNo", DocNumber},
                {"Welralin_DocRevision", DocRevision},
                {"Welralin_DocSheet", DocSheet}
            };
        }

        /// <summary>
        /// True whenever FileName is null or empty.
        /// </summary>
        public bool IsDescriptionOfOutlookMessage()
        {
            return string.IsNullOrEmpty(FileName);
        }
    }
}
