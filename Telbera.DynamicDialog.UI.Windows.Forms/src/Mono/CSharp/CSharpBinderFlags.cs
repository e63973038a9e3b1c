/*
 * Bit flags combinable with |; every member but None is one power-of-two bit, so CheckedContext |
 * ResultDiscarded is 257.
 */
using System;

namespace Mono.CSharp
{
    [Flags]
    public enum CSharpBinderFlags
    {
        None = 0,
        CheckedContext = 1,
        InvokeSimpleName = 2,
        InvokeSpecialName = 4,
        BinaryOperationLogical = 8,
        ConvertExplicit = 16,
        ConvertArrayIndex = 32,
        ResultIndexed = 64,
        ValueFromCompoundAssignment = 128,
        ResultDiscarded = 256
    }
}
