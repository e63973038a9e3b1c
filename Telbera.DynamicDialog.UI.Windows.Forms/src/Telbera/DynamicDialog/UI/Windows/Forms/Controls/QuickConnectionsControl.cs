/*
 * Shows up to six read-only connection fields whose slots are filled from a data lookup when a
 * document format control in the same generated UI triggers validation. ValidateControl reads the
 * caller's format object and hands it to OnDocumentFormatChanged, which fills labels and button
 * tags, resizes or hides the control, resets the count shown by the ObjectConnectionsControl and
 * republishes the set. Clicking a field opens an ObjectConnectionWindow whose first result
 * replaces that slot. The six button Tag values are the shared state: counting and publishing both
 * scan them and keep only ConnectedObjects with a non-empty ObjectKeyValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using JaltaRix;
using JaltaRix.GUI;
using WelveVia.Library.Entities;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using ZenviVio.DocMan;
using Welralin.Fnd.Base;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using DataAccess = JaltaRix.DataAccess;
using DocFormat = ZenviVio.DocMan.DocFormat;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public partial class QuickConnectionsControl : UserControl, IGeneratedControl
    {
        public bool UIReady { get; private set; }

        public DynamicMapping DynamicMapping { get; private set; }
        public Models.GeneratedUI GeneratedUI { get; private set; }

        /// <summary>
        /// Hides the control until a format with connection rows arrives; until this runs, UIReady
        /// is false and the ObjectConnectionsControl lookup returns null.
        /// </summary>
        public void OnUIReady(DynamicMapping dynamicMapping, Models.GeneratedUI ui)
        {
            DynamicMapping = dynamicMapping;

            GeneratedUI = ui;

			UIReady = true;

            Visible = false;
        }

        public object GetValue()
        {
            return null;
        }

        public object GetValue(string propertyName)
        {
            // ToLower makes the match case-insensitive, so "Value" also returns null; any other
            // name throws, and a null name throws on ToLower.
            if (propertyName.ToLower() == "value")
            {
                return GetValue();
            }
            throw new NotImplementedException();
        }

        public IValidator Validator
        {
            get { return new BasicStringValidator(); }
        }

        /// <summary>
        /// If the caller is a DocumentFormatControl, its "doc_format_object" value rebuilds the
        /// slots first; a value that is not a DocFormat, null included, leaves them as they were.
        /// </summary>
        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            if (!string.IsNullOrEmpty(callingControl) && GeneratedUI != null && GeneratedUI.DynamicMappings != null)
            {
                DynamicMapping foundCalledControlMapping = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.Key == callingControl);
                if (foundCalledControlMapping != null && foundCalledControlMapping.WindowsFormsControl.Control is DocumentFormatControl)
                {
                    object val = ((DocumentFormatControl)foundCalledControlMapping.WindowsFormsControl.Control).GetValue("doc_format_object");
                    if (val is DocFormat docFormat)
                    {
                        OnDocumentFormatChanged(docFormat);
                    }
                }
            }
            return ValidationHelper.ValidateControl(this, callingControl);
        }

        public bool SupportsStateOperations
        {
            get { return false; }
        }

        public Models.IGeneratedControlState GetState()
        {
            throw new NotImplementedException();
        }

        public void RestoreState(Models.IGeneratedControlState state)
        {
            throw new NotImplementedException();
        }

        public event Action<DynamicMapping> OnChange;

        /// <summary>
        /// A null tag, or a tag that is not a ConnectedObject, reads as empty through the
        /// null-conditional; for example, if only slot 2 holds a non-empty ObjectKeyValue the
        /// result is 1.
        /// </summary>
        public int GetNumberOfConnections()
        {
            int numberOfConnections = 0;

            for (int i = 0; i < 6; i++)
            {
                // The lookup depends on the designer Name strings txtFastConnection1 to 6; a
                // renamed button makes the indexer return null and the Tag access throw.
                ConnectedObject activeConnection = ((TextButton)Controls["txtFastConnection" + (i + 1)]).Tag as ConnectedObject;

                if (string.IsNullOrEmpty(activeConnection?.ObjectKeyValue))
                    continue;

                numberOfConnections++;
            }
            return numberOfConnections;
        }

        /// <summary>
        /// Shared by all six buttons; hidden slots have a null tag, so clicking them does nothing.
        /// Only the first result is kept, and a cancelled or empty result keeps the old tag, yet
        /// the common parameters are still rebuilt.
        /// </summary>
        void TxtFastConnectionClick(object sender, EventArgs e)
        {
            TextButton btn = sender as TextButton;

            if (!(btn?.Tag is ConnectedObject conObj))
                return;

            ObjectConnectionWindow dlg = new ObjectConnectionWindow(conObj, false, false);

            dlg.ShowDialog();

            if (dlg.Result != null && dlg.Result.Count > 0)
            {
                btn.Tag = dlg.Result[0];
                btn.Text = dlg.Result[0].ObjectKeyDescription;
                SetConnectionsNumber();
            }

            UpdateCommonParams();
        }

        void UpdateCommonParams()
        {
            List<WelralinConnectionObject> fastConnectionValues = new List<WelralinConnectionObject>();

            // The list is stored under "quick_object_connections" before the loop fills that same
            // object, and each call stores a new list, so slots emptied since the last call drop
            // out.
            CompilerContext.CompilerBase.CommonParams["quick_object_connections"] = fastConnectionValues;

            for (int i = 0; i < 6; i++)
            {
                ConnectedObject activeConnection = ((TextButton)Controls["txtFastConnection" + (i + 1)]).Tag as ConnectedObject;

                if (string.IsNullOrEmpty(activeConnection?.ObjectKeyValue))
                    continue;

                fastConnectionValues.Add(activeConnection);
            }
        }

        /// <summary>
        /// A null format yields no rows, so all six slots are hidden and cleared and the control
        /// collapses to height 0. The lookup uses DocClass and Value, with a null Value sent as an
        /// empty string.
        /// </summary>
        void OnDocumentFormatChanged(DocFormat classFormat)
        {
            DataTable dt = null;
            if (classFormat != null)
            {
                dt = new DataAccess().GetFastConnections(classFormat.DocClass, classFormat.Value ?? string.Empty, "");
            }

            // Ends as the bottom edge of the last filled slot; with the designer layout, three
            // rows give txtFastConnection3 at Y 59 plus height 20, so Height becomes 79.
            int lastTextBoxPosition = 0;
            int numberOfRows = dt != null ? dt.Rows.Count : 0;

            for (int i = 0; i < 6; i++)
            {
                Label lbl = (Label)Controls["lblFastConnection" + (i + 1)];
                TextButton txt = (TextButton)Controls["txtFastConnection" + (i + 1)];

                // Rows past the sixth are ignored; slots past the row count are hidden and their
                // tags nulled so counting and publishing skip them.
                if (i < numberOfRows)
                {
                    lbl.Visible = txt.Visible = true;
                    lbl.Text = string.Format("{0}:", dt.Rows[i]["LU_NAME_TRANS"]);
                    lbl.Tag = dt.Rows[i]["LU_NAME"].ToString();

                    // LU_NAME_TRANS gives the label text, and LU_NAME, LU_NAME_TRANS and view_name
                    // are copied as strings into the slot's ConnectedObject.
                    txt.Tag = new ConnectedObject(dt.Rows[i]["LU_NAME"].ToString(), dt.Rows[i]["LU_NAME_TRANS"].ToString(), dt.Rows[i]["view_name"].ToString());
                    txt.Text = string.Empty;

                    lastTextBoxPosition = txt.Location.Y + txt.Size.Height;
                }
                else
                {
                    lbl.Visible = txt.Visible = false;
                    txt.Text = string.Empty;
                    lbl.Tag = txt.Tag = null;
                }
            }

            if (numberOfRows > 0)
            {
                Visible = true;
                Height = lastTextBoxPosition;
            }
            else
            {
                Visible = false;
                Height = 0;
            }

            // The connections control is told zero after a rebuild, since every slot's text was
            // just blanked.
            SetConnectionsNumber(0);

            UpdateCommonParams();

            // Safe to dispose here because every value kept from the rows was converted to a
            // string or formatted text.
            dt?.Dispose();
        }

        DynamicMapping GetObjectConnectionsControl()
        {
            if (UIReady && GeneratedUI != null && GeneratedUI.DynamicMappings != null)
            {
                // Takes the first mapping holding an ObjectConnectionsControl; with none,
                // SetConnectionsNumber does nothing.
                DynamicMapping foundCalledControlMapping = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.WindowsFormsControl.Control is ObjectConnectionsControl);
                if (foundCalledControlMapping != null)
                {
                    return foundCalledControlMapping;
                }
            }
            return null;
        }

        void SetConnectionsNumber()
        {
            int number = GetNumberOfConnections();

            SetConnectionsNumber(number);
        }

        void SetConnectionsNumber(int number)
        {
            DynamicMapping foundCalledControlMapping = GetObjectConnectionsControl();
            if (foundCalledControlMapping != null)
            {
                ((ObjectConnectionsControl)foundCalledControlMapping.WindowsFormsControl.Control).SetConnectionsNumber(number);
            }
        }
    }
}
