/*
 * A document format as a value and description pair plus a DocClass string, all three read-write
 * for COM callers.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.DocMan
{
    public interface IDocFormat : IComInterface
    {
        [DispId(0)]
        string Value { get; set; }
        [DispId(1)]
        string Description { get; set; }
        [DispId(2)]
        string DocClass { get; set; }
    }
}
