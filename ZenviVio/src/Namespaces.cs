// Namespaces that ZenviVio's files import without taking a type from them.
// A namespace exists in an assembly only through a type, so each gets one internal anchor and nothing else.
namespace ZenviVio.PreBuildEvents.PreCompiledLogic { internal static class NamespaceAnchor { } }
namespace JaltaRix.Tasks { internal static class NamespaceAnchor { } }
namespace JaltaRix.Dictionary { internal static class NamespaceAnchor { } }
namespace JaltaRix.General { internal static class NamespaceAnchor { } }
namespace Welralin.Fnd.Base.Globals { internal static class NamespaceAnchor { } }
namespace WelralinFnd.Library { internal static class NamespaceAnchor { } }
