/*
 * Bit flags in which LoadStore equals Store | Load, that is 1 | 2 = 3.
 */
using System;
using System.Runtime.CompilerServices;

namespace Mono.CSharp
{
    [Flags]
    public enum AddressOp
    {
        Store = 1,
        Load = 2,
        LoadStore = 3
    }
}
