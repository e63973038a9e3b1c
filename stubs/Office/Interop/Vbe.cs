// Stand-in for Microsoft.Vbe.Interop: a workbook's VBA project and its references (the members the suite calls).
using System.Collections;

namespace Microsoft.Vbe.Interop
{
    public interface VBProject { References References { get; } }

    public interface References : IEnumerable { int Count { get; } void Remove(Reference bstrName); Reference AddFromFile(string FileName); }

    public interface Reference { string Name { get; } string FullPath { get; } }
}
