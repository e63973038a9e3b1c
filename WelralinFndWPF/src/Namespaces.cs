// The callers import these namespaces of the framework but take no type from them. A namespace
// exists in an assembly only through a type, so each gets one internal anchor and nothing else.
namespace WelralinFndWPF.Code { internal static class NamespaceAnchor { } }
namespace WelralinFndWPF.Controls.Collections { internal static class NamespaceAnchor { } }
namespace WelralinFndWPF.Controls.Dialogs { internal static class NamespaceAnchor { } }
namespace WelralinFndWPF.Controls.WelralinControls { internal static class NamespaceAnchor { } }
namespace WelralinFndWPF.Documents.Viewer { internal static class NamespaceAnchor { } }
namespace WelralinFndWPF.Interface.DragDrop { internal static class NamespaceAnchor { } }
namespace WelralinFndWPF.Logging { internal static class NamespaceAnchor { } }
namespace WelralinFndWPF.WelralinApplication { internal static class NamespaceAnchor { } }
namespace WelralinFndWPF.WPF_Classes { internal static class NamespaceAnchor { } }
namespace Welralin.Fnd.WPF.Shared { internal static class NamespaceAnchor { } }
namespace Welralin.Fnd.Globals.UILibraryWpf.Controls { internal static class NamespaceAnchor { } }
