/*
 * Works with workbook names through the name string alone. Set binds a name to a value or an
 * address, Get returns an untyped object, UpdateCell writes a value and GetReference returns a
 * string. Clear and Delete are declared as separate operations.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.ExcelTools
{
    public interface IName : IComInterface
    {
        [DispId(0)]
        ResultHolder Result { get; }

        [DispId(1)]
        bool Set(string name, string valueOrAddress);

        [DispId(2)]
        object Get(string name);

        [DispId(3)]
        bool UpdateCell(string name, object value);

        [DispId(4)]
        string GetReference(string name);

        [DispId(5)]
        bool Clear(string name);

        [DispId(6)]
        bool Delete(string name);
    }
}
