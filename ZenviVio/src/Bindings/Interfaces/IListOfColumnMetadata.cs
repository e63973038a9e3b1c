/*
 * Declares a dispatch COM interface for the column metadata set of one binding: a command string,
 * a count, enumeration whole or by index and count, and lookup by column name through either the
 * indexer or Get.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using ZenviVio.Bindings.BindingObject;

namespace ZenviVio.Bindings.Interfaces
{
    [Guid("13F122AB-D87F-48E0-85E9-545E26957ABE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IListOfColumnMetadata
    {
        [DispId(0)]
        string Command { get; set; }

        [DispId(1)]
        int Count { get; }

        [DispId(2)]
        IEnumerator GetEnumerator();

        [DispId(3)]
        IEnumerator GetEnumerator(int index, int count);

        [DispId(4)]
        ColumnMetadata this[string columnName] { get; }

        [DispId(5)]
        ColumnMetadata Get(string columnName);
    }
}
