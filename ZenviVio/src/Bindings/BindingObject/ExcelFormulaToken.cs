/*
 * Holds a formula token's text together with its type and subtype.
 */
using System.Runtime.InteropServices;

namespace ZenviVio.Bindings.BindingObject
{
    [ComVisible(false)]
    public class ExcelFormulaToken
    {
        internal ExcelFormulaToken(string value, ExcelFormulaTokenType type)
            : this(value, type, ExcelFormulaTokenSubtype.Nothing)
        { }

        /// <summary>
        /// The two-argument constructor sets the subtype to Nothing.
        /// </summary>
        internal ExcelFormulaToken(string value, ExcelFormulaTokenType type,
            ExcelFormulaTokenSubtype subtype)
        {
            Value = value;
            Type = type;
            Subtype = subtype;
        }

        /// <summary>
        /// Setters are internal, so only code in this assembly can change a token after it is
        /// built.
        /// </summary>
        public string Value { get; internal set; }
        public ExcelFormulaTokenType Type { get; internal set; }
        public ExcelFormulaTokenSubtype Subtype { get; internal set; }
    }
}
