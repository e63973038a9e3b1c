// Namespaces of the JaltaRix assembly that files import without using any of their types; declared so the imports resolve.
namespace JaltaRix.Controls.Dialogs { }
namespace JaltaRix.Diagnostek { }
namespace JaltaRix.Dictionary { }
namespace JaltaRix.DocMan { }
namespace JaltaRix.General { }
namespace JaltaRix.Tasks { }
namespace JaltaRix.DocumentFactory { }
namespace JaltaRix.DocumentTemplate { }
namespace JaltaRix.Forms { }
namespace JaltaRix.Helpers.Office { }
namespace JaltaRix.Library { }
namespace JaltaRix.Logic { }
namespace JaltaRix.Odyssey { }
namespace JaltaRix.OfficeUI { }
namespace JaltaRix.Result { }
namespace JaltaRix.Ribbons { }
