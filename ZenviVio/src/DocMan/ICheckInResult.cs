/*
 * Describes the outcome of a document check-in as a flat, COM-visible record. It holds a CheckedIn
 * flag and an ErrorMessage, plus the document's identifying strings: number, revision, sheet,
 * class, type, title, object id and version, file extension, local file name and path. Every
 * member is read-write, so whoever produces the result fills it in one field at a time.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.DocMan
{
    public interface ICheckInResult : IComInterface
    {
        [DispId(0)]
        bool CheckedIn { get; set; }
        [DispId(1)]
        string Class { get; set; }
        [DispId(2)]
        string FileExt { get; set; }
        [DispId(3)]
        string LocalFileName { get; set; }
        [DispId(4)]
        string LocalPath { get; set; }
        [DispId(5)]
        string No { get; set; }
        [DispId(6)]
        string ObjId { get; set; }
        [DispId(7)]
        string ObjVersion { get; set; }
        [DispId(8)]
        string Rev { get; set; }
        [DispId(9)]
        string Sheet { get; set; }
        [DispId(10)]
        string Title { get; set; }
        [DispId(11)]
        string Type { get; set; }
        [DispId(12)]
        string ErrorMessage { get; set; }
    }
}
