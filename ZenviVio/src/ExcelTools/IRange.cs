/*
 * Wraps a single named range. Only Initialize and Create take a name. GetAddress, IsEmpty, Clear
 * and Delete have no argument that identifies a range, so they depend on what the instance already
 * holds.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.ExcelTools
{
    public interface IRange : IComInterface
    {
        [DispId(0)]
        ResultHolder Result { get; }
        [DispId(1)]
        bool Initialize(string name);

        [DispId(2)]
        bool Create(string name, object range);
        [DispId(3)]
        bool Exist(string name);
        [DispId(4)]
        string GetAddress();
        [DispId(5)]
        bool IsEmpty();
        [DispId(6)]
        bool Clear();
        [DispId(7)]
        bool Delete();
    }
}
