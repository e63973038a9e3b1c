/*
 * Backs a dialog that offers up to six quick connection slots for a document class and format. The
 * constructor queries GetFastConnections once, fills slots in row order and hides the rest. Each
 * slot's commands then open a picker or clear a selection, and the accept command ends the dialog.
 * Accept gathers the selected objects of visible slots into ObjectsList and calls CloseAction,
 * which the owning window supplies, so callers read ObjectsList after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



using System.Linq.Expressions;

using System.Windows.Media.Animation;

using WelralinFndWPF.Infrastructure;
using Welralin.Fnd.Base;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.Library.Entities;

namespace WelveVia.UI.Windows.QuickConnectionsWindow
{
    public class QuickConnectionsViewModel : ViewModelBase
    {
        public QuickConnectionsViewModel(JaltaRix.DocClassFormat classFormat)
        {
            this.ObjectsList = new List<WelralinConnectionObject>();

            // There are always six slots, and Object1 to Object6 below refer to these same
            // instances, so updates made through ObjectsData[i] appear in bindings to the matching
            // ObjectN.
            this.ObjectsData = new QuickConnectionData[6]
            {
                new QuickConnectionData(),
                new QuickConnectionData(),
                new QuickConnectionData(),
                new QuickConnectionData(),
                new QuickConnectionData(),
                new QuickConnectionData()
            };

            this.Object1 = this.ObjectsData[0];
            this.Object2 = this.ObjectsData[1];
            this.Object3 = this.ObjectsData[2];
            this.Object4 = this.ObjectsData[3];
            this.Object5 = this.ObjectsData[4];
            this.Object6 = this.ObjectsData[5];


            // A missing format becomes an empty string, so the lookup still gets a non-null string
            // argument.
            var DocFormat = string.Empty;
            if (classFormat.DocFormat != null)
            {
                DocFormat = classFormat.DocFormat.Value;
            }

            var lookups = new JaltaRix.DataAccess();

            using (var connectedObjectsDataTable = lookups.GetFastConnections(classFormat.DocClass.Value, DocFormat, string.Empty))
            {
                // A null table counts as zero rows, which leaves every slot hidden by the second
                // loop.
                var connectedObjectsCount = (connectedObjectsDataTable != null) ? connectedObjectsDataTable.Rows.Count : 0;


                // Rows fill slots in table order; rows past the sixth have no slot and are not
                // shown.
                for (int i = 0; i < connectedObjectsCount && i < 6; i++)
                {
                    this.ObjectsData[i].IsVisible = true;
                    this.ObjectsData[i].LuName = connectedObjectsDataTable.Rows[i]["LU_NAME"].ToString();
                    this.ObjectsData[i].LuNameTrans = connectedObjectsDataTable.Rows[i]["LU_NAME_TRANS"].ToString();
                    this.ObjectsData[i].ViewName = connectedObjectsDataTable.Rows[i]["view_name"].ToString();
                }

                // Hides the leftover slots. For example, 4 rows leave slots 4 and 5 hidden, and
                // with 6 or more rows this loop does not run.
                for (int i = connectedObjectsCount; i < 6; i++)
                {
                    this.ObjectsData[i].IsVisible = false;
                }
            }


            

        }

        public Action CloseAction { get; set; }

        public List<WelralinConnectionObject> ObjectsList { get; private set; }
        public QuickConnectionData[] ObjectsData { get; private set; }

        public QuickConnectionData Object1 { get; private set; }
        public QuickConnectionData Object2 { get; private set; }
        public QuickConnectionData Object3 { get; private set; }
        public QuickConnectionData Object4 { get; private set; }
        public QuickConnectionData Object5 { get; private set; }
        public QuickConnectionData Object6 { get; private set; }

        #region Commands

        private ICommand _mouseDownCommand;
        private ICommand _acceptCommand;
        private ICommand _clearCommand;

        public ICommand MouseDownCommand
        {
            get
            {
                // Each command is built on first read and then reused. Its int parameter is the
                // slot index and must be 0 to 5, or the array access throws.
                if (_mouseDownCommand == null) _mouseDownCommand = new RelayCommand<int>(LoadConnectionObject);
                return _mouseDownCommand;
            }
        }

        public ICommand AcceptCommand
        {
            get
            {
                if (_acceptCommand == null) _acceptCommand = new RelayCommand(AcceptConnectionObjects);
                return _acceptCommand;
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                if (_clearCommand == null) _clearCommand = new RelayCommand<int>(ClearConnectionObjects);
                return _clearCommand;
            }
        }


        #endregion

        #region CommandMethods

        /// <summary>
        /// Opens the picker modally for one slot. Only the first result is kept, and if the picker
        /// returns null or an empty list the earlier selection stays. RefreshBindings is called
        /// afterwards because the slot's properties raise no change notifications themselves.
        /// </summary>
        private void LoadConnectionObject(int index)
        {        
            var window = new ObjectConnectionWindow.ObjectConnectionWindow(new ConnectedObject(ObjectsData[index].LuName, ObjectsData[index].LuNameTrans, ObjectsData[index].ViewName));
            window.ShowDialog();

            if ((window.Result != null) && (window.Result.Count > 0))
            {
                ObjectsData[index].ConnectionObject = window.Result[0];
                ObjectsData[index].Text = window.Result[0].ObjectKeyDescription;
            }

            ObjectsData[index].RefreshBindings();
        }

      

        /// <summary>
        /// Collects selections in slot order, skipping hidden slots and slots with no object. It
        /// then closes through CloseAction, which must be set beforehand; the window sets a default
        /// one.
        /// </summary>
        private void AcceptConnectionObjects()
        {
            for(var i=0;i<6;i++)
            {
                if(ObjectsData[i].IsVisible && ObjectsData[i].ConnectionObject != null)
                {
                    ObjectsList.Add(ObjectsData[i].ConnectionObject);
                }
            }

            this.CloseAction();
        }

        /// <summary>
        /// Empties one slot's selection and text; its visibility is left unchanged.
        /// </summary>
        private void ClearConnectionObjects(int index)
        {
            ObjectsData[index].ConnectionObject = null;
            ObjectsData[index].Text = string.Empty;

            ObjectsData[index].RefreshBindings();
        }

        #endregion



        /// <summary>
        /// Holds one slot's state. Its setters do not notify, so whoever changes Text,
        /// ConnectionObject or IsVisible must then call RefreshBindings.
        /// </summary>
        public class QuickConnectionData : ViewModelBase
        {
            public bool IsVisible { get; set; }
            public string LuNameTrans { get; set; }
            public string LuName { get; set; }
            public string ViewName { get; set; }

            /// <summary>
            /// Uses Collapsed rather than Hidden, so unused slots take no layout space.
            /// </summary>
            public Visibility Visibility
            {
                get
                {
                    if (this.IsVisible)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }

                }
            }

            public string Text { get; set; }
            /// <summary>
            /// The label is the translated name followed by a colon; a null LuNameTrans gives just
            /// ":".
            /// </summary>
            public string LabelText { get { return this.LuNameTrans + ":"; } }

            public bool ObjectSelected { get { return (this.ConnectionObject != null); } }
            public WelralinConnectionObject ConnectionObject { get; set; }


            /// <summary>
            /// Notifies only Text, ObjectSelected and Visibility; LabelText is not among them.
            /// </summary>
            public void RefreshBindings()
            {
                RaisePropertyChanged(() => Text);
                RaisePropertyChanged(() => ObjectSelected);
                RaisePropertyChanged(() => Visibility);

            }



        }
    }
}
