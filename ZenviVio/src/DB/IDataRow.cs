/*
 * Declares a COM row of fields with a count and lookup of one field by position or by name.
 */
using System.Runtime.InteropServices;

namespace ZenviVio.DB
{
    public interface IDataRow : IComInterface
    {
        [DispId(0)]
        DataField Field(object indexOrName);
        [DispId(1)]
        DataField[] Fields { get; }
        [DispId(2)]
        int Count { get; }
    }
}
