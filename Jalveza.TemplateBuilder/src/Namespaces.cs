// Short names that files of this add-in use for JaltaRix namespaces.
global using ApplicationAPI = JaltaRix.ApplicationAPI;
global using TableTemplate = JaltaRix.TableTemplate;

// Namespaces that files of this add-in import without using any of their types; declared so the imports resolve.
namespace Jalveza.TemplateBuilder.Handlers { }
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Pane { }
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.LinkWrapExtensions { }
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.TextProperties { }
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Common.LinkHelperExtensions { }
namespace JaltaRix.GUI.DragTextBox { }
namespace JaltaRix.GUI.HtmlLibrary { }
namespace JaltaRix.GUI.SelectMediaLibraryForm { }
namespace WelveVia.GUI.BuildingBlock.Controls { }
namespace Welralin.Fnd.GUI.Helpers { }
