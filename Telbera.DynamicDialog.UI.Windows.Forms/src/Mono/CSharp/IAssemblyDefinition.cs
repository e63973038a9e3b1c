/*
 * Contract describing an assembly: its names, compliance and missing flags, public key token, and
 * a relation test against another assembly.
 */
namespace Mono.CSharp
{
    public interface IAssemblyDefinition
    {
        string FullName { get; }

        bool IsCLSCompliant { get; }

        bool IsMissing { get; }

        string Name { get; }

        byte[] GetPublicKeyToken();

        bool IsFriendAssemblyTo(IAssemblyDefinition assembly);
    }
}
