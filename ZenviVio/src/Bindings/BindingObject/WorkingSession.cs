/*
 * Carries the state of one binding between Excel and its data: column metadata, the source and
 * mirror DataTables, and the name of the Excel table they feed. Save checks the session with
 * VerifySession, writes it as JSON inside a Json element and stores it in the workbook's custom
 * XML under WorkingSession[key]. Resume reads that part back into a new session, and Remove
 * deletes it. Assigning MirrorDataTable hooks the table's row events so that the owner's dirty
 * callback fires once after the first change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Xml;
using JaltaRix;
using JaltaRix.Helpers;
using ZenviVio.Bindings.Interfaces;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using CustomXMLPart = Microsoft.Office.Core.CustomXMLPart;

namespace ZenviVio.Bindings.BindingObject
{
    [Serializable]
    [ComVisible(false)]
    public sealed class WorkingSession
    {
        /// <summary>
        /// Reset to true on each MirrorDataTable assignment and cleared once the dirty callback has
        /// fired, so later edits don't repeat the callback.
        /// </summary>
        private bool _firstTimeChange = true;

        private readonly BindingObject _owner;

        public WorkingSession()
        {
            // Local time of creation. Resume replaces it with the saved value when the JSON holds
            // one.
            SessionStartTime = DateTime.Now;
        }

        public WorkingSession(BindingObject owner)
        {
            SessionStartTime = DateTime.Now;
            _owner = owner;
        }

        #region Properties

        public DateTime SessionStartTime { get; set; }
        public DateTime LastSaveTime { get; set; }
        public List<ColumnMetadata> SessionMetadata { get; set; }
        public DataTable SourceDataTable { get; set; }

        private DataTable _mirrorDataTable;

        public DataTable MirrorDataTable
        {
            get => _mirrorDataTable;
            set
            {
                // The value must not be null, since handlers are attached to it below.
                _mirrorDataTable = value;
                _firstTimeChange = true;
                void RowChangedAction()
                {
                    // Checked when each event fires. A session without an owner, or one not yet
                    // both Initialized and Filled, never reports changes and doesn't use up the
                    // one callback.
                    if (_owner != null && _firstTimeChange && Initialized && Filled)
                    {
                        _owner.TriggerDirtyCallback();
                        _firstTimeChange = false;
                    }
                }
                _mirrorDataTable.RowChanged += (a, b) =>
                {
                    RowChangedAction();
                };
                _mirrorDataTable.RowDeleted += (a, b) =>
                {
                    RowChangedAction();
                };
            }
        }

        public string TargetTableName { get; set; }

        public string ActiveSheetName { get; set; }
        public string CallbackMethodName { get; set; }
        public bool Initialized { get; set; }
        public bool Filled { get; set; }
        public string Command { get; set; }
        public List<int> ListOfPreviousRowReference { get; set; }
        public int PreviousRowCount { get; set; }
        public string MetadataSelect { get; set; }

        #endregion


        public void Save(BindingObject owner, string key)
        {
            using (new ApplicationAPI.WelralinSwitchCulture())
            {
                LastSaveTime = DateTime.Now;
                if (!VerifySession())
                    throw new WelralinException("WorkingSession cannot be verified.");
                // With default settings only the public properties are written, DataTables
                // included. The owner and the change flag are rebuilt by the constructor that
                // Resume uses.
                var output = JsonConvert.SerializeObject(this);
                var doc = new XmlDocument();
                var element = doc.CreateElement("Json");
                // Setting InnerText escapes markup characters in the JSON, so the text comes back
                // unchanged through InnerText in Resume.
                element.InnerText = output;
                doc.AppendChild(element);
                CustomXMLPartsHelper.Store(Globals.Instance.ApplicationApi, $"WorkingSession[{key}]", doc.InnerXml);
            }
        }

        public bool VerifySession()
        {
            var isValid = SourceDataTable != null && MirrorDataTable != null;
            isValid &= !string.IsNullOrEmpty(TargetTableName);
            using (new ApplicationAPI.WelralinSwitchCulture())
            {
                // When the current document is a Workbook, the tables and the name alone are not
                // enough: some sheet must hold a ListObject with exactly this name. For example,
                // TargetTableName "Orders" fails if that table was renamed. Other documents skip
                // this check.
                if (isValid && Globals.Instance.ApplicationApi.CurrentDocument() is Workbook doc)
                {
                    isValid = false;
                    foreach (Worksheet sheet in doc.Sheets)
                    {
                        foreach (ListObject lo in sheet.ListObjects)
                        {
                            if (lo.Name == TargetTableName)
                            {
                                isValid = true;
                                // Stops at the first match, and the check below then ends the
                                // sheet loop too.
                                break;
                            }
                        }

                        if (isValid)
                            break;
                    }
                }
            }

            return isValid;
        }

        public static WorkingSession Resume(BindingObject owner, string key)
        {
            var custxml =
                CustomXMLPartsHelper.Retrieve(Globals.Instance.ApplicationApi, $"WorkingSession[{key}]");

            // The session is created with its owner first, so the dirty callback also fires for a
            // resumed session.
            var result = new WorkingSession(owner);
            // Retrieve must find the part. MirrorDataTable is assigned only after its table has
            // been built, so loading its rows raises no dirty callback.
            JsonConvert.PopulateObject(custxml.InnerText, result);

            return result;
        }

        public static void Remove(string key)
        {
            // A key with no stored part does nothing.
            if (CustomXMLPartsHelper.Exists(Globals.Instance.ApplicationApi, $"WorkingSession[{key}]"))
                ((CustomXMLPart)CustomXMLPartsHelper.GetCustomPartInstance(Globals.Instance.ApplicationApi,
                    $"WorkingSession[{key}]")).Delete();
        }
    }
}
