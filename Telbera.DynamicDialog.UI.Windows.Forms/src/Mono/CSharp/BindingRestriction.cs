/*
 * Bit flags: None is zero and each other member holds one distinct bit.
 */
using System;

namespace Mono.CSharp
{
    [Flags]
    public enum BindingRestriction
    {
        None = 0,
        DeclaredOnly = 2,
        InstanceOnly = 4,
        NoAccessors = 8,
        OverrideOnly = 16
    }
}
