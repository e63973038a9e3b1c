/*
 * WPF view model that loads a document table for the given order numbers through EmailModel,
 * reshapes it for a grid with a leading checkbox column, and on create passes the chosen table
 * back to EmailModel to build an Outlook mail. The constructor runs GetDocumentList, which also
 * fills UserName and Version from the model once data arrives. Empty input, an empty result or any
 * exception shuts the process down through OnCloseCommand, and both commands end the process with
 * Environment.Exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Welralin.Fnd.Base;
using WelralinFndWPF.Infrastructure;
using Oas.Model;

namespace Oas.ViewModel
{
    public class EmailViewModel : INotifyPropertyChanged
    {
        private string _version = string.Empty;
        private string _userName = string.Empty;
        private readonly EmailModel _emailModel = new EmailModel();
        private DataTable _dataTable;
        private ICommand _createCommand;
        private ICommand _closeCommand;

        public bool CanExecute { get; set; } = true;
        public string[] OrderNo { get; internal set; }
        public IList<DataTable> DocList { get; set; } = new List<DataTable>();

        public EmailViewModel(string[] orderNo)
        {
            OrderNo = orderNo;
            // GetDocumentList appends to DocList, so on this first call index 0 is the table just
            // built.
            TblData = GetDocumentList(OrderNo)[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Built once on first access; the lambda reads CanExecute each time, so setting that
        /// property to false disables the command.
        /// </summary>
        public ICommand CreateCommand => _createCommand ?? (_createCommand = new RelayCommand<object>(OnCreateCommand, o => CanExecute));

        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(OnCloseCommand));

        public void OnCreateCommand(object obj)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            var docList = ObjectToDatatable(obj);
            GenerateOutlookMail(docList, OrderNo);
            // The process ends whatever GenerateOutlookMail returned.
            Environment.Exit(0);
        }

        private void OnCloseCommand()
        {
            WelralinDebug.Instance.WriteLine("=========================== Telbera OAS.exe Close ===========================",
                WELRALINTraceStatus.Success);
            Mouse.OverrideCursor = Cursors.Wait;
            Environment.Exit(0);
        }

        public static DataTable ObjectToDatatable(object list)
        {
            if (list is IList dataList)
            {
                // Only the first list element is used and it must be a DataTable;
                // DefaultView.Table is the underlying table itself, so any view sorting or
                // filtering is not applied.
                return ((DataTable)dataList[0]).DefaultView.Table;
            }
            // Input that is not a list gives an empty table with no columns.
            return new DataTable();
        }

        public DataTable TblData
        {
            get => _dataTable;
            set
            {
                _dataTable = value;
                OnPropertyChanged(nameof(TblData));
            }
        }

        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public bool GenerateOutlookMail(DataTable docList, string[] args)
        {
            return _emailModel.GenerateOutlookMail(docList, args);
        }

        public IList<DataTable> GetDocumentList(string[] args)
        {
            try
            {
                // Environment.Exit does not return, so this check stops the process; an empty args
                // array throws here instead and ends in the catch block.
                if (args[0] == "")
                {
                    OnCloseCommand();
                }
                var tbl = _emailModel.GetDocListDetails(args);
                if (tbl != null && tbl.Columns.Count > 0)
                {
                    UserName = "Logged in as: " + _emailModel.UserName + "@" + _emailModel.Environment;
                    Version = "OAS build " + _emailModel.Version;
                    // Adding the column at ordinal 0 shifts every original column one place right,
                    // so original column k is now at k+1.
                    tbl.Columns.Add("Select", typeof(bool)).SetOrdinal(0);
                    for (var i = 0; i < tbl.Rows.Count; i++)
                    {
                        tbl.Rows[i][0] = true;
                    }
                    // Removing index 2 before index 1 keeps the second index valid; this drops
                    // original columns 1 and 0, leaving original columns 2 and 3 at positions 1
                    // and 2.
                    tbl.Columns.Remove(tbl.Columns[2]);
                    tbl.Columns.Remove(tbl.Columns[1]);
                    tbl.Columns[1].ReadOnly = true;
                    tbl.Columns[2].ReadOnly = true;
                    // Descending order again keeps the indices stable; positions 6 to 3 are
                    // original columns 7 to 4, so the source table needs at least eight columns or
                    // this throws.
                    tbl.Columns.RemoveAt(6);
                    tbl.Columns.RemoveAt(5);
                    tbl.Columns.RemoveAt(4);
                    tbl.Columns.RemoveAt(3);
                    // Marks the rows with their default ticks as unchanged.
                    tbl.AcceptChanges();
                }
                else
                {
                    OnCloseCommand();
                }
                DocList.Add(tbl);
                return DocList;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.ToString());
                OnCloseCommand();
            }

            return DocList;
        }
    }
}
