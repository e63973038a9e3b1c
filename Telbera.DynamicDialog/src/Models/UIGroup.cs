/*
 * A labelled group of controls in a dialog, written to XML as a Group element with its controls
 * nested inside. Defaults such as column 0, a false Borderless and a non-positive ColumnSpan are
 * left out of the XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Telbera.DynamicDialog.Setters;

namespace Telbera.DynamicDialog.Models
{
    [Serializable()]
    [XmlType("Group")]
    public class UIGroup : UIControlBase
    {
        /// <summary>
        /// Leaves Id at 0 and Controls null; DynamicDialog.AddControl uses this form for its
        /// default group.
        /// </summary>
        public UIGroup()
        {

        }

        public UIGroup(int id, string label)
        {
            this.Id = id;
            this.Label = label;
        }

        [XmlAttribute("Id")]
        public int Id { get; set; }

        [XmlAttribute("Label")]
        public string Label { get; set; }

        [XmlArray("Controls")]
        public List<UIControl> Controls { get; set; }

        [XmlAttribute("Column")]
        public int Column { get; set; }

        [XmlAttribute("Borderless")]
        public bool Borderless { get; set; }

        [XmlAttribute("ColumnSpan")]
        public int ColumnSpan { get; set; }

        public bool ShouldSerializeColumn()
        {
            return Column != 0;
        }

        public bool ShouldSerializeBorderless()
        {
            return Borderless;
        }

        public bool ShouldSerializeColumnSpan()
        {
            return ColumnSpan > 0;
        }

        [XmlIgnore]
        public UIGroupSetter Setter
        {
            get
            {
                return new UIGroupSetter(this);
            }
        }

        /// <summary>
        /// Creates a control already tagged with this group's Id and appends it directly, which
        /// skips DynamicDialog's key and type name checks. The returned control is the one in the
        /// list, so filling it through its Setter updates the group.
        /// </summary>
        public UIControl NewControl()
        {
            UIControl newuicontrol = new UIControl();
            newuicontrol.Group = this.Id;
            if(Controls == null)
            {
                Controls = new List<UIControl>();
            }
            Controls.Add(newuicontrol);
            return newuicontrol;
        }

        public override UIControlKind Kind
        {
            get { return UIControlKind.Group; }
        }

        /// <summary>
        /// For example, Label Main gives "group : Main"; without a label it returns "Group".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Label))
            {
                return $"group : {Label}";
            }
            return this.Kind.ToString();
        }
    }
}
