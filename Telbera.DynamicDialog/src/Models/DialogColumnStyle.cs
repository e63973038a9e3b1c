/*
 * XML-serialisable sizing entry for one column of the dialog layout: a column index, a SizeType
 * and a size value, all written as attributes.
 */
using System;
using System.Xml.Serialization;

namespace Telbera.DynamicDialog.Models
{
    [Serializable]
    public class DialogColumnStyle
    {
        /// <summary>
        /// Empty constructor used when XmlSerializer creates the object.
        /// </summary>
        public DialogColumnStyle()
        {
        }

        public DialogColumnStyle(int column, float value, SizeType sizeType)
        {
            this.Column = column;
            this.SizeType = sizeType;
            this.SizeValue = value;
        }

        [XmlAttribute("Column")]
        public int Column { get; set; }

        [XmlAttribute("SizeType")]
        public SizeType SizeType { get; set; }

        [XmlAttribute("SizeValue")]
        public float SizeValue { get; set; }


        /// <summary>
        /// Returns true whenever SizeValue is not zero; for example, 0f gives false and 25f gives
        /// true.
        /// </summary>
        public bool ShouldSerializeWidthInPercent()
        {
            return SizeValue != 0;
        }
    }
}
