/*
 * Delegate for a callable that hands its result back through the ref parameter.
 */
namespace Mono.CSharp
{
    public delegate void CompiledMethod(ref object retvalue);
}
