/*
 * Declares the dispatch COM interface for one bound column's settings. These are its database and
 * display names, visibility, data type and the Excel ListColumn it maps to. It also carries an
 * optional list of values, a comment column, a default formula or value, and flags for watching
 * changes and formatting by type.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml.Serialization;
using JaltaRix;
using ZenviVio.Bindings.BindingObject;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace ZenviVio.Bindings.Interfaces
{
    [Guid("2F45002E-B619-46C4-B8E1-7767E24DA10D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IColumnMetadata
    {
        [DispId(0)]
        bool VisibleInExcel { get; set; }

        [DispId(1)]
        string ColumnName { get; set; }

        [DispId(2)]
        string DisplayColumnName { get; set; }

        [DispId(3)]
        bool Hidden { get; set; }

        [DispId(4)]
        DataType FndType { get; set; }

        [DispId(5)]
        [XmlIgnore]
        ListColumn ExcelColumn { get; set; }

        /// <summary>
        /// The new modifier hides object.ToString on the interface, so ToString gets its own DispId
        /// and can be called through IDispatch.
        /// </summary>
        [DispId(6)]
        [ComVisible(true)]
        new string ToString();

        [DispId(7)]
        LovTarget Lov { get; set; }
        [DispId(8)]
        string CommentColumnName { get; set; }

        [DispId(9)]
        string DefaultFormula { get; set; }

        [DispId(10)]
        object GetDefaultValue();
        [DispId(11)]
        bool UnderSurveillance { get; set; }

        [DispId(12)]
        bool FormatAsDataType { get; set; }

        [DispId(13)]
        void SetDefaultValue(object value);

        [DispId(14)]
        string DefaultValue { get; set; }
    }
}
