/*
 * XML-serialisable key/value string pair used as a control parameter, with both parts written as
 * attributes.
 */
using Telbera.DynamicDialog.UI;
using System;
using System.Xml.Serialization;

namespace Telbera.DynamicDialog.Models
{
    [Serializable]
    public class Parameter
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        public Parameter()
        {

        }

        public Parameter(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
        /// <summary>
        /// Shows the key and value only when both are non-empty; otherwise it falls back to the
        /// type name.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(Value))
            {
                return $"{nameof(Parameter)}: {Key} {nameof(Value)}: {Value}";
            }

            return base.ToString();
        }
    }
}
