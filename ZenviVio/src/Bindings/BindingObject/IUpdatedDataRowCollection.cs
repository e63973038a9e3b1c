/*
 * Declares a dispatch-only COM interface for a counted collection of updated rows that can be
 * enumerated whole or from an index over a count.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace ZenviVio.Bindings.BindingObject
{
    [Guid("C0BB13CE-AFA2-4DFE-9FB1-7E91F2B68CAB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUpdatedDataRowCollection
    {
        IEnumerator GetEnumerator();

        IEnumerator GetEnumerator(int index, int count);

        int Count { get; }
    }
}
