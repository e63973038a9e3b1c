/*
 * XML-serialisable rule that ties a control to another control's key through an operator and an
 * optional comparison value. All three fields are written as XML attributes.
 */
using System;
using System.Xml.Serialization;


namespace Telbera.DynamicDialog.Models
{
    [Serializable]
    public class Condition
    {
        /// <summary>
        /// Parameterless constructor, which XmlSerializer needs to create instances while reading.
        /// </summary>
        public Condition()
        {
        }

        /// <summary>
        /// Stores only the key string of the given control, so a null control throws, and later
        /// changes to that control's Key are not seen here.
        /// </summary>
        public Condition(UIControl dependentOf, OperatorEnum operatorType)
        {
            this.DependentOf = dependentOf.Key;
            this.Operator = operatorType;
        }

        public Condition(UIControl dependentOf, OperatorEnum operatorType, string value)
        {
            this.DependentOf = dependentOf.Key;
            this.Operator = operatorType;
            this.Value = value;
        }
        public Condition(string dependentOf, OperatorEnum operatorType, string value)
        {
            this.DependentOf = dependentOf;
            this.Operator = operatorType;
            this.Value = value;
        }

        [XmlAttribute("DependentOf")]
        public string DependentOf { get; set; }

        [XmlAttribute("Operator")]
        public OperatorEnum Operator { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        /// <summary>
        /// Shows all three parts when both key and value are set and omits Value when it is empty.
        /// When DependentOf is empty it falls back to the type name.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(DependentOf) && !string.IsNullOrEmpty(Value))
            {
                return $"{nameof(DependentOf)}:{DependentOf} {nameof(Operator)}: {Operator} {nameof(Value)}: {Value}";
            }
            else if (!string.IsNullOrEmpty(DependentOf) && string.IsNullOrEmpty(Value))
            {
                return $"{nameof(DependentOf)}:{DependentOf} {nameof(Operator)}: {Operator}";
            }

            return base.ToString();
        }

    }
}
