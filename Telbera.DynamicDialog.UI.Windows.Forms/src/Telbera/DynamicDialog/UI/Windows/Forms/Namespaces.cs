// Namespaces that 019's controls import without taking a type from them.
// A namespace exists in an assembly only through a type, so each gets one internal anchor and nothing else.
namespace CompilerContext { internal static class NamespaceAnchor { } }
namespace Telbera.DynamicDialog.BaseLibrary.Extensions { internal static class NamespaceAnchor { } }
namespace Telbera.DynamicDialog.UI.Windows.Forms.Extensions { internal static class NamespaceAnchor { } }
namespace Telbera.DynamicDialog.UI.Windows.Forms.Behaviours { internal static class NamespaceAnchor { } }
