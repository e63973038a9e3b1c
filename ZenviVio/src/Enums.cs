/*
 * Defines the shared enumerations: variant type codes, view and copy modes, text colors, error and
 * debug levels, bind directions, column data types, command operations and actions, cell formats
 * and ribbon button kinds.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio
{
    /// <summary>
    /// Values are the VB VarType codes, e.g. vbString 8 and vbNull 1; DataSet uses vbNull to mark
    /// DBNull cells. vbArray (8192) is a flag combined with an element code, such as 8192 + 8 for a
    /// string array.
    /// </summary>
    public enum Welralin
    {
        vbString = 8,
        vbInteger = 2,
        vbSingle = 4,
        vbDecimal = 14,
        vbBoolean = 11,
        vbDate = 7,
        vbObject = 9,
        vbLong = 3,
        vbByte = 17,
        vbDouble = 5,
        vbArray = 8192,
        vbCurrency = 6,
        vbDataObject = 13,
        vbEmpty = 0,
        vbError = 10,
        vbNull = 1,
        vbUserDefinedType = 36,
        vbVariant = 12
    }

    public enum ViewCommand
    {
        CheckExist,
        View,
        GetCopy,
    }

    public enum TextColor
    {
        Green,
        WelralinGreen,
        Orange,
        Red,
        Yellow
    }

    public enum WelralinErrorLevel
    {
        Infolevel,
        WarningLevel,
        Errorlevel
    }

    public enum Direction
    {
        In,
        Out,
        InOut
    }

    /// <summary>
    /// Member order gives the values 0 to 8, and DataSet.AddColumn maps each member to a CLR column
    /// type.
    /// </summary>
    public enum DataType
    {
        Unknown,
        Binary,
        Boolean,
        Date,
        Integer,
        Number,
        Text,
        Time,
        TimeStamp
    }

    public enum Operation
    {
        New,
        Modify,
        Remove
    }

    public enum Action
    {
        Check,
        Do,
        Prepare
    }

    public enum WelralinDebugStatus
    {
        Info,
        Warning,
        Exception
    }

    public enum WelralinCellFormat
    {
        NewValue,
        Update,
        UpdateSpecial,
        ErrorMsg,
        Neutral
    }

    public enum CopyType
    {
        Original,
        View,
        ViewIfExist
    }

    public enum RibbonButtonType
    {
        Button,
        ToggleButton
    }
}
