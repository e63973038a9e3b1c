using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using OpenXmlTable = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace JaltaRix.TableTemplate
{
    /// <summary>
    /// The look of a report table in a Word document (its Open XML markup) and which report column each table
    /// column shows; kept per table in the custom XML part Welralin_TableTemplates.
    /// </summary>
    public class WordTableStyle
    {
        public string TableXml { get; private set; }
        public Dictionary<string, int> ColumnNames { get; private set; }

        public WordTableStyle(OpenXmlTable table, Dictionary<string, int> columnNames)
            : this(table.OuterXml, columnNames)
        {
        }

        private WordTableStyle(string tableXml, Dictionary<string, int> columnNames)
        {
            TableXml = tableXml;
            ColumnNames = columnNames ?? new Dictionary<string, int>();
        }

        public static string Serialize(string id, WordTableStyle style)
        {
            return new XElement("WordTableStyle", new XAttribute("ID", id),
                new XElement("Table", style.TableXml),
                new XElement("Columns", style.ColumnNames.Select(c => new XElement("Column", new XAttribute("Name", c.Key), new XAttribute("Index", c.Value))))).ToString(SaveOptions.DisableFormatting);
        }

        public static WordTableStyle Deserialize(string xml)
        {
            XElement element = XElement.Parse(xml);
            var columns = element.Element("Columns")?.Elements("Column").ToDictionary(c => (string)c.Attribute("Name"), c => (int)c.Attribute("Index"));
            return new WordTableStyle((string)element.Element("Table") ?? string.Empty, columns);
        }
    }
}
