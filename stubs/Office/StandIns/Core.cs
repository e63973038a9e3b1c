// Stand-ins of the shared Office objects: document properties (custom ones read from and written into Office Open XML files), custom XML parts, a ribbon control, task panes and command bars (context menus).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;
using Microsoft.Office.Interop;

namespace Microsoft.Office.Core
{
    /// <summary>A document's custom or built-in properties; indexed from 1 or by name, as in Office.</summary>
    public class DocumentPropertiesClass : DocumentProperties
    {
        internal readonly List<DocumentPropertyClass> Items = new List<DocumentPropertyClass>();

        public DocumentPropertiesClass(params string[] builtInNames)
        {
            foreach (string name in builtInNames)
                Items.Add(new DocumentPropertyClass(this, name, MsoDocProperties.msoPropertyTypeString, string.Empty));
        }

        public int Count => Items.Count;

        public DocumentProperty this[object Index] =>
            (Index is int i ? Items.ElementAtOrDefault(i - 1) : Items.FirstOrDefault(p => string.Equals(p.Name, Index as string, StringComparison.OrdinalIgnoreCase)))
            ?? throw new ArgumentException("Invalid procedure call or argument: " + Index);

        /// <summary>
        /// LinkToContent and LinkSource are ignored, and the given Value is always stored. In
        /// Office, a property linked to content takes its value from the named source in the
        /// document.
        /// </summary>
        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value, object LinkSource)
        {
            if (Items.Any(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A property named " + Name + " exists.");
            var property = new DocumentPropertyClass(this, Name, Type is MsoDocProperties type ? type : MsoDocProperties.msoPropertyTypeString, Value);
            Items.Add(property);
            StandIn.Record($"DocumentProperties.Add {Name}={Value}");
            return property;
        }

        /// <summary>The form a late-bound caller (InvokeMember "Add" with four arguments) reaches.</summary>
        public DocumentProperty Add(string Name, bool LinkToContent, object Type, object Value) => Add(Name, LinkToContent, Type, Value, null);

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();

        /// <summary>Takes the custom properties (docProps/custom.xml) of an Office Open XML file's bytes; other bytes hold none.</summary>
        internal void Load(byte[] file, Func<Stream, bool, OpenXmlPackage> open)
        {
            if (!IsPackage(file))
                return;
            using (var package = open(new MemoryStream(file), false))
                foreach (var property in package.GetPartsOfType<CustomFilePropertiesPart>().SelectMany(part => part.Properties.Elements<CustomDocumentProperty>()))
                {
                    string text = property.FirstChild?.InnerText;
                    var (type, value) = property.FirstChild is VTBool ? (MsoDocProperties.msoPropertyTypeBoolean, bool.Parse(text))
                        : property.FirstChild is VTInt32 ? (MsoDocProperties.msoPropertyTypeNumber, int.Parse(text, CultureInfo.InvariantCulture))
                        : property.FirstChild is VTDouble ? (MsoDocProperties.msoPropertyTypeFloat, double.Parse(text, CultureInfo.InvariantCulture))
                        : property.FirstChild is VTFileTime ? (MsoDocProperties.msoPropertyTypeDate, DateTime.Parse(text, CultureInfo.InvariantCulture))
                        : (MsoDocProperties.msoPropertyTypeString, (object)text);
                    Items.Add(new DocumentPropertyClass(this, property.Name, type, value));
                }
        }

        /// <summary>The file's bytes with these properties as its custom properties, as Office writes them on saving.</summary>
        internal byte[] SaveInto(byte[] file, Func<Stream, bool, OpenXmlPackage> open)
        {
            if (!IsPackage(file))
                return file;
            var stream = new MemoryStream();
            stream.Write(file, 0, file.Length);
            using (var package = open(stream, true))
            {
                var part = package.GetPartsOfType<CustomFilePropertiesPart>().FirstOrDefault() ?? package.AddNewPart<CustomFilePropertiesPart>();
                int id = 2;
                part.Properties = new Properties(Items.Select(p => new CustomDocumentProperty(
                    p.Value is bool b ? new VTBool(b ? "true" : "false")
                    : p.Value is int || p.Value is short || p.Value is long ? new VTInt32(Convert.ToString(p.Value, CultureInfo.InvariantCulture))
                    : p.Value is double || p.Value is float || p.Value is decimal ? new VTDouble(Convert.ToString(p.Value, CultureInfo.InvariantCulture))
                    : p.Value is DateTime d ? new VTFileTime(d.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    : (OpenXmlElement)new VTLPWSTR(Convert.ToString(p.Value, CultureInfo.InvariantCulture)))
                    { FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = id++, Name = p.Name }));
            }
            return stream.ToArray();
        }

        private static bool IsPackage(byte[] file) => file.Length > 4 && file[0] == 'P' && file[1] == 'K';
    }

    public class DocumentPropertyClass : DocumentProperty
    {
        private readonly DocumentPropertiesClass _owner;
        private object _value;

        internal DocumentPropertyClass(DocumentPropertiesClass owner, string name, MsoDocProperties type, object value)
        {
            _owner = owner;
            Name = name;
            Type = type;
            _value = value;
        }

        public string Name { get; }
        public MsoDocProperties Type { get; }

        public object Value
        {
            get => _value;
            set
            {
                _value = value;
                StandIn.Record($"DocumentProperty.Value {Name}={value}");
            }
        }

        public void Delete()
        {
            _owner.Items.Remove(this);
            StandIn.Record("DocumentProperty.Delete " + Name);
        }
    }

    public class CustomXMLPartsClass : CustomXMLParts
    {
        internal readonly List<CustomXMLPartClass> Items;

        /// <summary>
        /// A new collection starts empty. In a real Office document, the collection already holds
        /// the document's built-in parts, such as its core properties.
        /// </summary>
        public CustomXMLPartsClass() : this(new List<CustomXMLPartClass>()) { }

        private CustomXMLPartsClass(List<CustomXMLPartClass> items) => Items = items;

        public int Count => Items.Count;
        public CustomXMLPart this[object Index] => Index is int i ? Items[i - 1] : SelectByID(Index as string);

        /// <summary>
        /// SchemaCollection is ignored, so the XML is never validated against any schema.
        /// </summary>
        public CustomXMLPart Add(string XML, object SchemaCollection)
        {
            var part = new CustomXMLPartClass(this, XML);
            Items.Add(part);
            StandIn.Record("CustomXMLParts.Add " + part.Id);
            return part;
        }

        public CustomXMLPart SelectByID(string Id) => Items.FirstOrDefault(p => p.Id == Id);

        public CustomXMLParts SelectByNamespace(string NamespaceURI) => new CustomXMLPartsClass(Items.Where(p => p.NamespaceURI == NamespaceURI).ToList());

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public class CustomXMLPartClass : CustomXMLPart
    {
        private readonly CustomXMLPartsClass _owner;

        internal CustomXMLPartClass(CustomXMLPartsClass owner, string xml)
        {
            _owner = owner;
            XML = xml;
            NamespaceURI = string.IsNullOrEmpty(xml) ? string.Empty : XDocument.Parse(xml).Root.Name.NamespaceName;
        }

        public string Id { get; } = Guid.NewGuid().ToString("B").ToUpperInvariant();
        public string NamespaceURI { get; }
        public string XML { get; }

        public void Delete()
        {
            _owner.Items.Remove(this);
            StandIn.Record("CustomXMLPart.Delete " + Id);
        }
    }

    /// <summary>The control whose callback the host invokes.</summary>
    public class RibbonControlClass : IRibbonControl
    {
        public RibbonControlClass(string id) => Id = id;

        public string Id { get; }
        public object Context { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>The ribbon handed to an add-in's onLoad callback; it records the invalidations.</summary>
    public class RibbonUIClass : IRibbonUI
    {
        /// <summary>
        /// These methods only record the call. Unlike Office, they make no callbacks be queried
        /// again and activate no tab.
        /// </summary>
        public void Invalidate() => StandIn.Record("Ribbon.Invalidate");
        public void InvalidateControl(string ControlID) => StandIn.Record("Ribbon.InvalidateControl " + ControlID);
        public void ActivateTab(string ControlID) => StandIn.Record("Ribbon.ActivateTab " + ControlID);
        public void ActivateTabQ(string ControlID, string Namespace) => StandIn.Record($"Ribbon.ActivateTabQ {ControlID} {Namespace}");
    }

    /// <summary>Creates task panes; the host hands it the way to create a control from its ProgId.</summary>
    public class CTPFactoryClass : ICTPFactory
    {
        private readonly Func<string, object> _createControl;

        public CTPFactoryClass(Func<string, object> createControl) => _createControl = createControl;

        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            StandIn.Record($"CTPFactory.CreateCTP {CTPAxID} {CTPTitle}");
            return new CustomTaskPaneClass(CTPTitle, _createControl(CTPAxID), CTPParentWindow);
        }
    }

    public class CustomTaskPaneClass : CustomTaskPane
    {
        private bool _visible;

        public CustomTaskPaneClass(string title, object control, object window)
        {
            Title = title;
            ContentControl = control;
            Window = window;
        }

        public string Title { get; }
        public object ContentControl { get; }
        public object Window { get; }
        public int Width { get; set; } = 300;
        public int Height { get; set; } = 600;
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;
        public event _CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange;

        public bool Visible
        {
            get => _visible;
            set
            {
                bool changed = _visible != value;
                _visible = value;
                StandIn.Record($"CustomTaskPane.Visible {Title}={value}");
                if (changed) VisibleStateChange?.Invoke(this);
            }
        }

        /// <summary>
        /// Delete only records the call, and the pane keeps working afterwards. In Office, a
        /// deleted pane's members throw.
        /// </summary>
        public void Delete() => StandIn.Record("CustomTaskPane.Delete " + Title);
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>The command bars (context menus) by name, made on first use; no cell is being edited, so every built-in command is enabled.</summary>
    public class CommandBarsClass : CommandBars
    {
        private readonly List<CommandBarClass> _bars = new List<CommandBarClass>();

        /// <summary>
        /// An unknown name creates an empty bar here. In Office, an unknown name fails.
        /// </summary>
        public CommandBar this[object Index] => _bars.FirstOrDefault(b => b.Name == (string)Index) ?? Add((string)Index);

        private CommandBarClass Add(string name)
        {
            var bar = new CommandBarClass(name);
            _bars.Add(bar);
            return bar;
        }

        public bool GetEnabledMso(string idMso) => true;
        /// <summary>
        /// Only records the call; no built-in command is run, unlike Office.
        /// </summary>
        public void ExecuteMso(string idMso) => StandIn.Record("CommandBars.ExecuteMso " + idMso);
        public IEnumerator GetEnumerator() => _bars.ToList().GetEnumerator();
    }

    public class CommandBarClass : CommandBar
    {
        internal CommandBarClass(string name) => Name = name;

        public string Name { get; }
        /// <summary>
        /// Always 0 here, whereas Office reports the bar's actual height.
        /// </summary>
        public int Height => 0;
        public bool Visible { get; set; }
        public CommandBarControls Controls { get; } = new CommandBarControlsClass();

        /// <summary>The first control of the type and tag, searched in popups too when Recursive is true.</summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive) =>
            ((CommandBarControlsClass)Controls).Find(Type as MsoControlType?, Tag as string, Recursive is bool r && r);
    }

    public class CommandBarControlsClass : CommandBarControls
    {
        internal readonly List<CommandBarControlClass> Items = new List<CommandBarControlClass>();

        /// <summary>
        /// Id, Parameter, Before and Temporary are ignored, and the control is always appended
        /// last. In Office, Before sets the position and Id adds a built-in control.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            var control = Type is MsoControlType type && type == MsoControlType.msoControlPopup ? new CommandBarPopupClass(this) : (CommandBarControlClass)new CommandBarButtonClass(this);
            Items.Add(control);
            return control;
        }

        internal CommandBarControl Find(MsoControlType? type, string tag, bool recursive) =>
            Items.FirstOrDefault(c => (type == null || c.Type == type) && (tag == null || c.Tag == tag))
            ?? (recursive ? Items.OfType<CommandBarPopupClass>().Select(p => ((CommandBarControlsClass)p.Controls).Find(type, tag, true)).FirstOrDefault(c => c != null) : null);

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public abstract class CommandBarControlClass : CommandBarControl
    {
        private readonly CommandBarControlsClass _owner;

        protected CommandBarControlClass(CommandBarControlsClass owner) => _owner = owner;

        internal abstract MsoControlType Type { get; }
        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public int Index => _owner.Items.IndexOf(this) + 1;

        public void Delete(object Temporary)
        {
            _owner.Items.Remove(this);
            StandIn.Record("CommandBarControl.Delete " + Caption);
        }
    }

    public class CommandBarPopupClass : CommandBarControlClass, CommandBarPopup
    {
        internal CommandBarPopupClass(CommandBarControlsClass owner) : base(owner) { }

        internal override MsoControlType Type => MsoControlType.msoControlPopup;
        public CommandBarControls Controls { get; } = new CommandBarControlsClass();
    }

    /// <summary>A menu command; Execute is the user's click.</summary>
    public class CommandBarButtonClass : CommandBarControlClass, CommandBarButton
    {
        internal CommandBarButtonClass(CommandBarControlsClass owner) : base(owner) { }

        internal override MsoControlType Type => MsoControlType.msoControlButton;
        public MsoButtonStyle Style { get; set; }
        public MsoButtonState State { get; set; }
        public stdole.IPictureDisp Picture { get; set; }
        public stdole.IPictureDisp Mask { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        public void Execute()
        {
            bool cancel = false;
            StandIn.Record("CommandBarButton.Execute " + Caption);
            Click?.Invoke(this, ref cancel);
        }
    }
}
