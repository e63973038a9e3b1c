/*
 * A value and its description for one document class, exposed to COM with both fields read-write.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.DocMan
{
    public interface IDocClass : IComInterface
    {
        [DispId(0)]
        string Value { get; set; }
        [DispId(1)]
        string Description { get; set; }
    }
}
