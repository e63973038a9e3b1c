/*
 * A COM-visible name, value and type triple. OfType maps the CLR type of a DataTable column to the
 * Welralin VarType code, and it is hidden from COM callers.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;

namespace ZenviVio.DB
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5C8E2A41-7D3B-4F6E-9A12-3B7C4D5E6F70")]
    [ComSourceInterfaces(typeof(IDataField))]
    public class DataField : IDataField, IComInterface
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public Welralin Type { get; set; }

        /// <summary>
        /// The VBA VarType code of a column's CLR type.
        /// </summary>
        [ComVisible(false)]
        public static Welralin OfType(DataColumn column)
        {
            // Several CLR types can share one code: Char becomes vbString, Int32 and Int64 both
            // become vbLong. Any type not listed, such as Guid or UInt32, becomes vbVariant.
            switch (System.Type.GetTypeCode(column.DataType))
            {
                case TypeCode.String: case TypeCode.Char: return Welralin.vbString;
                case TypeCode.Int16: return Welralin.vbInteger;
                case TypeCode.Int32: case TypeCode.Int64: return Welralin.vbLong;
                case TypeCode.Single: return Welralin.vbSingle;
                case TypeCode.Double: return Welralin.vbDouble;
                case TypeCode.Decimal: return Welralin.vbDecimal;
                case TypeCode.Boolean: return Welralin.vbBoolean;
                case TypeCode.DateTime: return Welralin.vbDate;
                case TypeCode.Byte: return Welralin.vbByte;
                default: return Welralin.vbVariant;
            }
        }
    }
}
