// Namespaces that files of this library import without using any of their types; declared so the imports resolve.
namespace WelralinSys.Enums { }
namespace Welralin.Fnd.DataAccess.Constants.Enums { }
namespace Welralin.Gui.Wpf.Base { }
