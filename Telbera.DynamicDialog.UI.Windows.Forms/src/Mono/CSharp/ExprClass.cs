/*
 * Byte-backed enum whose members run from zero in order, Unresolved 0 through Nothing 10.
 */
namespace Mono.CSharp
{
    public enum ExprClass : byte
    {
        Unresolved,
        Value,
        Variable,
        Namespace,
        Type,
        TypeParameter,
        MethodGroup,
        PropertyAccess,
        EventAccess,
        IndexerAccess,
        Nothing
    }
}
