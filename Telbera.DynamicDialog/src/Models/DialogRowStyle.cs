using System;
using System.Xml.Serialization;

namespace Telbera.DynamicDialog.Models
{
    //could extend DialogColumnStyle but don't want to force users how to redraw stuff of this change
    [Serializable]
    public class DialogRowStyle
    {
        public DialogRowStyle()
        {
        }
        /// <summary>
        /// Argument order is row, value, sizeType, matching DynamicDialog.AddRowStyle. All three
        /// attributes are always written, including a zero SizeValue.
        /// </summary>
        public DialogRowStyle(int row, float value, SizeType sizeType)
        {
            this.Row = row;
            this.SizeType = sizeType;
            this.SizeValue = value;
        }

        [XmlAttribute("Row")]
        public int Row { get; set; }

        [XmlAttribute("SizeType")]
        public SizeType SizeType { get; set; }

        [XmlAttribute("SizeValue")]
        public float SizeValue { get; set; }

        public bool ShouldSerializeHeightInPercent()
        {
            return SizeValue != 0;
        }
    }
}
