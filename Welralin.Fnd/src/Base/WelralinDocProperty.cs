using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Welralin.Fnd.Base
{
    /// <summary>One custom document property as the framework keeps it.</summary>
    public class WelralinDocProperty
    {
        public WelralinDocProperty() { }

        public WelralinDocProperty(string name, object value, WELRALINDocPropType type, bool updated = true, bool linked = false)
        {
            Name = name;
            Value = value;
            Type = type;
            Updated = updated;
            Linked = linked;
        }

        public string Name { get; set; }
        public object Value { get; set; }
        public WELRALINDocPropType Type { get; set; }
        /// <summary>Set when the value must be written to the document.</summary>
        public bool Updated { get; set; }
        /// <summary>Set when the property is the document's (read from it) rather than only the framework's.</summary>
        public bool Linked { get; set; }

        /// <summary>The longest text a custom document property holds.</summary>
        public const int MaxLength = 255;

        public bool IsNull => Value == null || Value is DBNull || (Value is string text && text.Length == 0);
        public string StringValue => Value is DateTime date ? date.ToShortDateString() : Convert.ToString(Value);
        public bool MaxLengthExceeded => (StringValue ?? string.Empty).Length > MaxLength;
    }

    /// <summary>Document properties by name (names compare case-insensitively, the first of a name wins).</summary>
    public class WelralinDocPropertyCol : IEnumerable
    {
        private readonly List<WelralinDocProperty> _items = new List<WelralinDocProperty>();

        public int Count => _items.Count;

        public void Add(WelralinDocProperty property) => _items.Add(property);

        public void Remove(int index)
        {
            if (index >= 0 && index < _items.Count)
                _items.RemoveAt(index);
        }

        public void Clear() => _items.Clear();

        public WelralinDocProperty Item(int index) => _items[index];
        [IndexerName("Property")]
        public WelralinDocProperty this[int index] => _items[index];
        [IndexerName("Property")]
        public WelralinDocProperty this[string name] => Item(name);

        /// <summary>The property of a name; null when there is none.</summary>
        public WelralinDocProperty Item(string name) =>
            _items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The value of a property; an empty string when there is none.</summary>
        public dynamic Value(string name) => Item(name)?.Value ?? string.Empty;

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>The properties of a document (AGlobal._docProp holds the active document's).</summary>
    public class WelralinDocumentProperties
    {
        public WelralinDocumentProperties() { }

        /// <summary>Reads the custom document properties of an Office document (a Word document, workbook or presentation).</summary>
        public WelralinDocumentProperties(object application, object document)
        {
            foreach (dynamic property in ((dynamic)document).CustomDocumentProperties)
                PropertyCollection.Add(new WelralinDocProperty((string)property.Name, (object)property.Value, WELRALINDocPropType.Text, false, true));
        }

        public WelralinDocPropertyCol PropertyCollection { get; set; } = new WelralinDocPropertyCol();

        /// <summary>The exclude list Empty was last given.</summary>
        public string ExcludeList { get; private set; } = string.Empty;

        public void Clear() => PropertyCollection.Clear();

        /// <summary>Drops the check-out marks, so a copy of the document is not taken for the checked-out one.</summary>
        public void ClearCheckInMode()
        {
            foreach (string name in new[] { "Welralin_DocCheckedOut", "Welralin_DocCheckedOutByApp" })
            {
                var property = PropertyCollection.Item(name);
                if (property != null)
                    PropertyCollection.Remove(PropertyCollection.Cast<WelralinDocProperty>().ToList().IndexOf(property));
            }
        }

        /// <summary>Removes every property whose name is not in the exclude list (names separated by ',' or ';').</summary>
        public void Empty(string excludeList)
        {
            ExcludeList = excludeList ?? string.Empty;
            var keep = new HashSet<string>(ExcludeList.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase);
            var kept = PropertyCollection.Cast<WelralinDocProperty>().Where(p => keep.Contains(p.Name)).ToList();
            PropertyCollection.Clear();
            kept.ForEach(PropertyCollection.Add);
        }
    }
}
