/*
 * Describes one stored document as a read-write COM record: class, number, revision, sheet, title,
 * type, object id and version, file extension, format size, local file name and path, and an
 * LuName. It has the same identifying strings as ICheckInResult, but carries FormatSize and LuName
 * where that record has the CheckedIn flag and ErrorMessage.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.DocMan
{
    public interface IDocumentInfo : IComInterface
    {
        [DispId(0)]
        string Class { get; set; }
        [DispId(1)]
        string FileExt { get; set; }
        [DispId(2)]
        string FormatSize { get; set; }
        [DispId(3)]
        string LocalFileName { get; set; }
        [DispId(4)]
        string LocalPath { get; set; }
        [DispId(5)]
        string LuName { get; set; }
        [DispId(6)]
        string No { get; set; }
        [DispId(7)]
        string ObjId { get; set; }
        [DispId(8)]
        string ObjVersion { get; set; }
        [DispId(9)]
        string Rev { get; set; }
        [DispId(10)]
        string Sheet { get; set; }
        [DispId(11)]
        string Title { get; set; }
        [DispId(12)]
        string Type { get; set; }
    }
}
