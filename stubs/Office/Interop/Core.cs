// Stand-in for Microsoft.Office.Core (shared Office types, ribbon, task panes, document properties): only the types and members the suite calls.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("2D549160-E0A6-FD43-41C2-A477B63EED31")]
    public interface IRibbonExtensibility { string GetCustomUI(string RibbonID); }

    [ComImport, Guid("E565A0DB-7F91-1AB4-647C-8DFC441D6B3C")]
    public interface IRibbonUI { void Invalidate(); void InvalidateControl(string ControlID); void ActivateTab(string ControlID); void ActivateTabQ(string ControlID, string Namespace); }

    [ComImport, Guid("90DAAF74-6D5B-5645-C984-468796FEBE6D")]
    public interface IRibbonControl { string Id { get; } object Context { get; } string Tag { get; } }

    [ComImport, Guid("DFB17B46-9A23-9BF2-049C-B73894E03328")]
    public interface ICustomTaskPaneConsumer { void CTPFactoryAvailable(ICTPFactory CTPFactoryInst); }

    [ComImport, Guid("B6B64361-B5F0-7884-0761-B699D7269CFA")]
    public interface ICTPFactory { CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow = null); }

    [ComImport, Guid("CA440E12-0623-8CB0-4701-477AEE869701")]
    public interface CustomTaskPane : _CustomTaskPane, _CustomTaskPaneEvents_Event { }

    public delegate void _CustomTaskPaneEvents_VisibleStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    /// <summary>
    /// A plain interface here: the interop assembly marks this event interface with
    /// ComEventInterface, so += there hooks Office's connection point, while here the event is
    /// raised only by whatever class implements it.
    /// </summary>
    public interface _CustomTaskPaneEvents_Event { event _CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange; }

    [ComImport, Guid("03056846-7793-054B-B6D8-576B7CCF6AD7")]
    public interface _CustomTaskPane
    {
        string Title { get; }
        object ContentControl { get; }
        object Window { get; }
        bool Visible { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        MsoCTPDockPosition DockPosition { get; set; }
        void Delete();
    }

    [ComImport, Guid("6B578581-B8CE-2AC1-898C-C13610457796")]
    public interface CommandBars : IEnumerable
    {
        CommandBar this[object Index] { get; }
        bool GetEnabledMso(string idMso);
        void ExecuteMso(string idMso);
    }

    [ComImport, Guid("3D1EDC31-572F-8115-08AD-7BA60B1E4B9B")]
    public interface CommandBar { CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null); string Name { get; } int Height { get; } bool Visible { get; set; } CommandBarControls Controls { get; } }

    [ComImport, Guid("DC0845FA-8755-BC24-FF13-CB4A7096CDB3")]
    public interface CommandBarControls : IEnumerable { CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null); }

    [ComImport, Guid("B55DFCF8-151E-616A-1465-11029683705E")]
    public interface CommandBarControl { string Caption { get; set; } string Tag { get; set; } bool Visible { get; set; } bool Enabled { get; set; } int Index { get; } void Delete(object Temporary = null); }

    [ComImport, Guid("8B67825A-58B9-B689-AC02-20DC08EE40F3")]
    public interface CommandBarButton : CommandBarControl
    {
        MsoButtonStyle Style { get; set; }
        MsoButtonState State { get; set; }
        stdole.IPictureDisp Picture { get; set; }
        stdole.IPictureDisp Mask { get; set; }
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    [ComImport, Guid("BBAA1BEC-05C0-CA55-8E79-52EA7326DCA9")]
    public interface CommandBarPopup : CommandBarControl { CommandBarControls Controls { get; } }

    [ComImport, Guid("3D224144-442E-C0BF-A6BC-26E0033F3F4B")]
    public interface DocumentProperties : IEnumerable
    {
        int Count { get; }
        DocumentProperty this[object Index] { get; }
        DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null);
    }

    [ComImport, Guid("26BB33E2-B64B-2E94-7BD2-36B77255D2B3")]
    public interface DocumentProperty { string Name { get; } object Value { get; set; } MsoDocProperties Type { get; } void Delete(); }

    [ComImport, Guid("F0C27126-9D45-2FCA-69B9-3F42541A4D88")]
    public interface CustomXMLParts : _CustomXMLParts { }

    [ComImport, Guid("578C2BA7-8853-9E6C-081D-E122D62F108D")]
    public interface _CustomXMLParts : IEnumerable
    {
        int Count { get; }
        CustomXMLPart this[object Index] { get; }
        CustomXMLPart Add(string XML = "", object SchemaCollection = null);
        CustomXMLPart SelectByID(string Id);
        CustomXMLParts SelectByNamespace(string NamespaceURI);
    }

    [ComImport, Guid("F054A650-2674-2BA4-42E1-78CE9103A1BE")]
    public interface CustomXMLPart : _CustomXMLPart { }

    [ComImport, Guid("2E53DF44-2592-5DFB-9ADE-825AEE7046F4")]
    public interface _CustomXMLPart { string Id { get; } string NamespaceURI { get; } string XML { get; } void Delete(); }

    /// <summary>
    /// Numbered from zero here, so msoButtonDown is 0 and msoButtonUp is 1; in Office msoButtonUp
    /// is 0 and msoButtonDown is -1.
    /// </summary>
    public enum MsoButtonState { msoButtonDown, msoButtonUp }

    /// <summary>
    /// msoCTPDockPositionRight is 0 here but 2 in Office, where 0 is the left dock.
    /// </summary>
    public enum MsoCTPDockPosition { msoCTPDockPositionRight }

    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }

    public enum MsoDocProperties { msoPropertyTypeNumber = 1, msoPropertyTypeBoolean, msoPropertyTypeDate, msoPropertyTypeString, msoPropertyTypeFloat }

    /// <summary>
    /// msoPlaceholder is 0 here, unlike Office's 14.
    /// </summary>
    public enum MsoShapeType { msoPlaceholder }

    /// <summary>
    /// 0 here, unlike Office, where msoTextOrientationHorizontal is 1.
    /// </summary>
    public enum MsoTextOrientation { msoTextOrientationHorizontal }

    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }

    public enum MsoButtonStyle { msoButtonAutomatic, msoButtonIcon, msoButtonCaption, msoButtonIconAndCaption }

    public enum RibbonControlSize { RibbonControlSizeRegular, RibbonControlSizeLarge }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);
}
