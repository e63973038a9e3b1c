/*
 * Edits the ribbon settings kept as "key=value" Param elements inside a RibbonConfig element.
 * Every public change goes through Edit, which loads the part (or an empty skeleton), applies one
 * change, saves the part, hands the same entries to the current document's info and invalidates
 * the ribbon. All of this runs inside Run, so failures end up in Result rather than reaching the
 * COM caller. Keys are built from control ids such as "Group2" or "ToggleButton7", and IdOf maps a
 * display name back to its id by scanning the "_Name" entries.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using JaltaRix.ApplicationAPI;
using ZenviVio.Utilities.RibbonElements;

namespace ZenviVio.Utilities
{
    /// <summary>
    /// Writes the add-in's ribbon settings ("Button5_Label=Refresh", ...) into the workbook's
    /// "PowerToolsRibbonConfig" custom XML part, which Connect's ribbon callbacks read. Groups and
    /// buttons are found by the name stored under "Group{n}_Name" and "Button{n}_Name".
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9D60B154-7FAE-4C2D-A048-5B1EAF9D8C74")]
    [ComSourceInterfaces(typeof(IRibbonTools))]
    public sealed class RibbonTools : PowerToolsBase, IRibbonTools, IComInterface
    {
        private const string ConfigPart = "PowerToolsRibbonConfig";

        // The add-in's ribbon XML holds four buttons (btn1 ... btn12) in each group (grp1 ... grp3).
        private const int ButtonsPerGroup = 4;

        /// <summary>
        /// Uses the button's own GroupIndex; only SetGroup and SetTab overwrite it from the group.
        /// </summary>
        public void SetButton(RibbonButton button) => Edit(c => WriteButton(c, button));

        public void SetGroup(RibbonGroup group) => Edit(c => WriteGroup(c, group));

        public void SetTab(RibbonTab ribbonTab) => Edit(c =>
        {
            Set(c, "Tab_Visible", ribbonTab.Visible);
            Set(c, "Tab_Label", ribbonTab.Label);
            ribbonTab.GroupList.ForEach(g => WriteGroup(c, g));
        });

        // The add-in has a single tab, so the name picks nothing.
        public void HideTab(string name) => Edit(c => Set(c, "Tab_Visible", false));

        public void ShowTab(string name) => Edit(c => Set(c, "Tab_Visible", true));

        /// <summary>
        /// RemoveAll empties RibbonConfig, so afterwards both the stored part and the settings
        /// handed to the document are empty.
        /// </summary>
        public void ClearRibbon() => Edit(c => c.RemoveAll());

        public void GroupVisibility(string name, bool show) => SetGroupParam(name, "Visible", show);

        public void RemoveGroup(string name) => Edit(c => Remove(c, IdOf(c, name, "Group")));

        public void GroupLabel(string name, string label) => SetGroupParam(name, "Label", label);

        public void RemoveButton(string buttonName) => Edit(c => Remove(c, IdOf(c, buttonName, "Button", "ToggleButton")));

        public void ButtonEnabled(string buttonName, bool enabled) => SetButtonParam(buttonName, "Enabled", enabled);

        public void ButtonVisible(string buttonName, bool visible) => SetButtonParam(buttonName, "Visible", visible);

        public void ButtonImage(string buttonName, string imageMsoName) => SetButtonParam(buttonName, "Image", imageMsoName);

        public void ButtonScreentip(string buttonName, string text) => SetButtonParam(buttonName, "Screentip", text);

        public void ButtonSupertip(string buttonName, string text) => SetButtonParam(buttonName, "Supertip", text);

        public void ButtonSize(string buttonName, string size) => SetButtonParam(buttonName, "Size", size);

        public void ButtonAction(string buttonName, string action) => SetButtonParam(buttonName, "Action", action);

        public void ButtonLabel(string buttonName, string label) => SetButtonParam(buttonName, "Label", label);

        public void ButtonSupressError(string buttonName, bool supress) => SetButtonParam(buttonName, "SupressError", supress);

        /// <summary>
        /// A button and a toggle button of the same number share their place; the settings move to
        /// the other kind's keys.
        /// </summary>
        public void ButtonType(string buttonName, RibbonButtonType buttonType) => Edit(c =>
        {
            string id = IdOf(c, buttonName, "Button", "ToggleButton");
            // For "ToggleButton5", "Button" is found at index 6 and the tail is "5", so switching
            // to Button gives "Button5"; switching "Button5" to ToggleButton gives
            // "ToggleButton5".
            string newId = buttonType + id.Substring(id.IndexOf("Button") + "Button".Length);
            // The "_" stops "Button1" from also renaming the "Button12_..." entries.
            foreach (XmlNode param in Params(c).Where(p => p.InnerText.StartsWith(id + "_")))
                param.InnerText = newId + param.InnerText.Substring(id.Length);
        });

        /// <summary>
        /// Runs outside Edit, so nothing is stored; with no ribbon loaded it does nothing and still
        /// reports success.
        /// </summary>
        public void ActivateTab() => Run(() => Connect.Ribbon?.ActivateTab("tabPowerTools"));

        private void SetGroupParam(string name, string param, object value) =>
            Edit(c => Set(c, IdOf(c, name, "Group") + "_" + param, value));

        /// <summary>
        /// Both "Button" and "ToggleButton" ids are searched, so the caller needs only the name;
        /// "Label" on Button5 writes "Button5_Label".
        /// </summary>
        private void SetButtonParam(string name, string param, object value) =>
            Edit(c => Set(c, IdOf(c, name, "Button", "ToggleButton") + "_" + param, value));

        private static void WriteGroup(XmlElement config, RibbonGroup group)
        {
            string id = "Group" + group.Index;
            Set(config, id + "_Name", group.Name);
            Set(config, id + "_Visible", group.Visible);
            Set(config, id + "_Label", group.Label);
            foreach (RibbonButton button in group.ButtonList)
            {
                // Overwrites the button's GroupIndex with this group's Index, so the button lands
                // in this group's slots whatever it held before.
                button.GroupIndex = group.Index;
                WriteButton(config, button);
            }
        }

        private static void WriteButton(XmlElement config, RibbonButton button)
        {
            // Group 2, position 3 gives (2 - 1) * 4 + 3 = 7, so "Button7"; group 3, position 4
            // gives 12, the last slot.
            string id = button.ButtonType.ToString() + ((button.GroupIndex - 1) * ButtonsPerGroup + button.PositionInGroup);
            Set(config, id + "_Name", button.Name);
            Set(config, id + "_Visible", button.Visible);
            Set(config, id + "_Enabled", button.Enabled);
            Set(config, id + "_Size", button.Size);
            Set(config, id + "_Image", button.ImageMso);
            Set(config, id + "_Label", button.Label);
            Set(config, id + "_Screentip", button.ScreenTip);
            Set(config, id + "_Supertip", button.SuperTip);
            Set(config, id + "_Action", button.OnAction);
            Set(config, id + "_SupressError", button.SupressError);
        }

        /// <summary>
        /// Copied into an array, so callers may remove or append children while looping over it.
        /// </summary>
        private static XmlNode[] Params(XmlElement config) => config.ChildNodes.Cast<XmlNode>().ToArray();

        /// <summary>Booleans are written as "true"/"false", as the callbacks compare them.</summary>
        private static void Set(XmlElement config, string key, object value)
        {
            // Matches "key=" ignoring case, so an existing entry is overwritten rather than
            // duplicated; when there is none, a new Param element is appended.
            XmlNode param = Params(config).FirstOrDefault(p => p.InnerText.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
                            ?? config.AppendChild(config.OwnerDocument.CreateElement("Param"));
            // A null value leaves "key=" with nothing after it; any other non-bool value is
            // written through its ToString.
            param.InnerText = key + "=" + (value is bool ? value.ToString().ToLower() : value);
        }

        private static void Remove(XmlElement config, string id)
        {
            foreach (XmlNode param in Params(config).Where(p => p.InnerText.StartsWith(id + "_")))
                config.RemoveChild(param);
        }

        /// <summary>The control id ("Group2", "Button5", ...) whose "_Name" entry holds name.</summary>
        private static string IdOf(XmlElement config, string name, params string[] kinds)
        {
            // Only entries with exactly one "=" count, and the name comparison ignores case. If
            // two controls share a name, the first matching entry in document order wins.
            string[] entry = Params(config).Select(p => p.InnerText.Split('='))
                .FirstOrDefault(kv => kv.Length == 2 && kv[0].EndsWith("_Name") && kinds.Any(k => kv[0].StartsWith(k))
                                      && string.Equals(kv[1], name, StringComparison.OrdinalIgnoreCase));
            // "Button5_Name" loses its suffix to give "Button5"; with no match, the exception
            // reaches Result through Run.
            return entry?[0].Remove(entry[0].Length - "_Name".Length)
                   ?? throw new WelralinException($"'{name}' was not found on the ribbon.");
        }

        /// <summary>
        /// Edits the RibbonConfig element of the active workbook's part, stores the part again,
        /// refreshes the settings the callbacks read and invalidates the ribbon.
        /// </summary>
        private void Edit(Action<XmlElement> edit) => Run(() =>
        {
            var api = (ExcelApi)JaltaRix.Globals.Instance.ApplicationApi;
            var doc = new XmlDocument();
            // When no part is found, the skeleton supplies an empty RibbonConfig to edit.
            doc.LoadXml(api.GetCustomXmlPart(api.GetCustomXmlPartProperty(ConfigPart))?.XML ?? "<PowerTools><RibbonConfig /></PowerTools>");
            // If the edit throws, as IdOf does for an unknown name, the part is not written and
            // the ribbon is not invalidated.
            edit((XmlElement)doc.GetElementsByTagName("RibbonConfig")[0]);
            api.UpdateCustomXmlPart(ConfigPart, doc.OuterXml);
            // Every entry is joined with a trailing ";", as in
            // "Tab_Visible=true;Group1_Name=Tools;", so the callbacks' settings match the part
            // just stored.
            api.CurrentDocumentInfo()?.SetPowerToolsConfig(string.Concat(doc.GetElementsByTagName("RibbonConfig")
                .Cast<XmlNode>().SelectMany(c => c.ChildNodes.Cast<XmlNode>()).Select(p => p.InnerText + ";")));
            Connect.Ribbon?.Invalidate();
        });

        private void Run(System.Action action)
        {
            // Cleared first, so Success and Message describe only this call.
            Result.Clear();
            try
            {
                action();
                Result.Success = true;
            }
            catch (Exception ex)
            {
                // The exception stops here; the caller sees it only through Result.Message and the
                // debug line.
                Result.Message = ex.Message;
                WelralinDebug.Instance.WriteLine("RibbonTools: " + ex.Message);
            }
        }
    }
}
