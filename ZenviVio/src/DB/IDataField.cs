/*
 * Declares a COM field: a name, a value of any kind and a VB variant type code for that value.
 */
using System.Runtime.InteropServices;

namespace ZenviVio.DB
{
    public interface IDataField : IComInterface
    {
        [DispId(0)]
        string Name { get; set; }
        [DispId(1)]
        object Value { get; set; }
        [DispId(2)]
        Welralin Type { get; set; }
    }
}
