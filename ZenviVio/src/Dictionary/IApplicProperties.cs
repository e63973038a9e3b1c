/*
 * Describes, for COM callers, a read-write record of five strings: a sheet name, an Excel table,
 * an application name, its version and a status text position.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.Dictionary
{
    public interface IApplicProperties : IComInterface
    {
        [DispId(0)]
        string SheetName { get; set; }
        [DispId(1)]
        string ExcelTable { get; set; }
        [DispId(2)]
        string ApplicName { get; set; }
        [DispId(3)]
        string ApplicVersion { get; set; }
        [DispId(4)]
        string StatusTextPosition { get; set; }
    }
}
