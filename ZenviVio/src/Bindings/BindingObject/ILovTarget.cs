/*
 * Declares a COM-exposed list-of-values source: its kind, a worksheet Range, an SQL text, and
 * whether several values may be picked.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio.Bindings.BindingObject
{
    public interface ILovTarget : IComInterface
    {
        [DispId(0)]
        LovType Type { get; set; }

        [DispId(1)]
        Range TargetRange { get; set; }

        [DispId(2)]
        string TargetSql { get; set; }

        [DispId(3)]
        bool MultiSelect { get; set; }
    }
}
