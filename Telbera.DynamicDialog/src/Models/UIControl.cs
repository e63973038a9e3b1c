/*
 * Describes one field of a dialog, with its XML form and small helpers for conditions and
 * parameters. Most properties are written as attributes, and the ShouldSerialize methods drop
 * those left at defaults such as 0, Left, Visible or false, so the XML stays short. The CLR type
 * is not stored: Type resolves TypeName through CLRTypeMapper on each read. Setter gives a fluent
 * way to fill this same instance.
 */
using Telbera.DynamicDialog.Setters;
using Telbera.DynamicDialog.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Telbera.DynamicDialog.Models
{
    [Serializable()]
    [XmlType("Control")]
    public class UIControl : UIControlBase
    {
        /// <summary>
        /// Conditions starts as an empty list, while Parameters stays null until the first
        /// AddParameter call.
        /// </summary>
        public UIControl()
        {
            this.Conditions = new List<Condition>();
        }

        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("Label")]
        public string Label { get; set; }

        [XmlAttribute("Sequence")]
        public int Sequence { get; set; }

        [XmlAttribute("Column")]
        public int Column { get; set; }

        /// <summary>
        /// When the control is added through DynamicDialog.AddControl, -1 means the top level and 0
        /// means the default group; any other value must match an existing group id.
        /// </summary>
        [XmlAttribute("Group")]
        public int Group { get; set; }

        // cannot serialize the actual type
        // so we just store the name and will dynamically lookup the desired type
        [XmlAttribute("Type")]
        public string TypeName { get; set; }

        [XmlAttribute("Mandatory")]
        public bool Mandatory { get; set; }

        [XmlAttribute("Visibility")]
        public Visibility Visibility { get; set; }

        [XmlAttribute("Length")]
        public int Length { get; set; }

        [XmlAttribute("SQL")]
        public string SQL { get; set; }

        [XmlAttribute("LOV")]
        public List<string> LOV { get; set; }

        [XmlAttribute("AttributeName")]
        public string AttributeName { get; set; }

        [XmlAttribute("Alignment")]
        public Alignment Alignment { get; set; }


        /// <summary>
        /// Without attributes, these two lists are written as child elements; Parameters is left
        /// out while it is null.
        /// </summary>
        public List<Parameter> Parameters { get; set; }

        public List<Condition> Conditions { get; set; }

        public bool ShouldSerializeSequence()
        {
            return Sequence != 0;
        }

        public bool ShouldSerializeColumn()
        {
            return Column != 0;
        }

        /// <summary>
        /// Group 0 is omitted from the XML and reads back as 0, the int default.
        /// </summary>
        public bool ShouldSerializeGroup()
        {
            return Group != 0;
        }

        public bool ShouldSerializeLength()
        {
            return Length != 0;
        }

        public bool ShouldSerializeAlignment()
        {
            return Alignment != Alignment.Left;
        }

        public bool ShouldSerializeVisibility()
        {
            return Visibility != Visibility.Visible;
        }

        public bool ShouldSerializeMandatory()
        {
            return Mandatory;
        }

        public bool ShouldSerializeParameters()
        {
            return Parameters != null;
        }

        /// <summary>
        /// Resolved afresh on every read and never serialized. It is null for a missing, empty or
        /// unrecognised TypeName; for example, "Int" gives the int ControlType and "date" gives
        /// null.
        /// </summary>
        [XmlIgnore]
        public ControlType Type
        {
            get
            {

                if (TypeName != null)
                {
                    if (!string.IsNullOrEmpty(TypeName))
                    {
                        return CLRTypeMapper.MapDynamicType(TypeName);

                    }

                }
                return null;
            }
        }

        /// <summary>
        /// Each read creates a new setter bound to this instance, so changes made through it apply
        /// here.
        /// </summary>
        [XmlIgnore]
        public UIControlSetter Setter
        {
            get
            {
                return new UIControlSetter(this);
            }
        }

        /// <summary>
        /// Stores only the key of dependentOf; leaving value null gives a condition with no
        /// comparison value.
        /// </summary>
        public void AddCondition(UIControl dependentOf, OperatorEnum operatorType, string value = null)
        {
            AddCondition(new Condition(dependentOf, operatorType, value));
        }

        /// <summary>
        /// Recreates the list if it has been set to null.
        /// </summary>
        public void AddCondition(Condition condition)
        {
            if (this.Conditions == null)
            {
                this.Conditions = new List<Condition>();
            }

            Conditions.Add(condition);
        }

        /// <summary>
        /// Keys stay unique within the list: an existing key has its value replaced in place, and
        /// otherwise a new Parameter is appended. The key comparison is ordinal and case-sensitive.
        /// </summary>
        public void AddParameter(string key, string value)
        {
            if (this.Parameters == null)
            {
                this.Parameters = new List<Parameter>();
            }

            if (Parameters.Any(a => a.Key == key))
            {
                //Update parameter
                var fparameter = Parameters.FirstOrDefault(a => a.Key == key);
                if (fparameter != null)
                {
                    fparameter.Value = value;
                }
                return;
            }
            Parameters.Add(new Parameter(key, value));
        }

        /// <summary>
        /// Returns the first matching value, or an empty string when there is no list or no such
        /// key, so a missing key and an empty value look the same.
        /// </summary>
        public string GetParameter(string key)
        {
            if(this.Parameters != null)
            {
                var parameter = Parameters.FirstOrDefault(f => f.Key == key);
                if(parameter != null)
                {
                    return parameter.Value;
                }
            }

            return string.Empty;
        }

        public override UIControlKind Kind
        {
            get { return UIControlKind.Control; }
        }

        /// <summary>
        /// For example, TypeName int and Key age give "int : age"; without both it returns
        /// "Control".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(TypeName))
            {
                return $"{TypeName} : {Key}";
            }
            return this.Kind.ToString();
        }
    }
}
