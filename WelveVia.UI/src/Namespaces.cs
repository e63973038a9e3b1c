// Namespaces that files import (010's Connect.CheckInNew.cs, 013's own views) without taking a type from them.
// A namespace exists in an assembly only through a type, so each gets one internal anchor and nothing else.
// (WelveVia.UI.Resources is not declared: it would hide WelveVia.UI.Properties.Resources in this
// assembly's namespaces, so its one import in SearchDocumentBaseViewModel.cs was dropped.)
namespace WelveVia.UI.Abstractions { internal static class NamespaceAnchor { } }
namespace WelveVia.UI.Views.ContainedObject { internal static class NamespaceAnchor { } }
namespace WelveVia.UI.Windows.SearchWindow.Settings { internal static class NamespaceAnchor { } }
namespace WelveViaBase.Classes { internal static class NamespaceAnchor { } }
namespace Newtonsoft.Json.Utilities { internal static class NamespaceAnchor { } }
