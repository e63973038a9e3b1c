/*
 * Describes one table column for COM and JSON callers: its name, data type, Excel visibility,
 * display name and default values. Only JsonProperty members are serialized, so the linked Excel
 * ListColumn is null after deserialization until it is set again. With a column linked, setting
 * DisplayColumnName or Hidden also renames or hides the sheet column, with Excel events off during
 * the write. Reading DisplayColumnName returns the Excel header when no display name was stored.
 */
using System;
using System.Runtime.InteropServices;
using JaltaRix;
using ZenviVio.Bindings.Interfaces;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using _Application = Microsoft.Office.Interop.Excel._Application;

// ReSharper disable once CheckNamespace
#pragma warning disable 1591 //XML ON CLASSES
namespace ZenviVio.Bindings.BindingObject
{
    // ReSharper disable once InconsistentNaming
    [Guid("E826BCBB-ED5B-4663-BD4C-1EA6B8C7903B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IColumnMetadata))]
    [JsonObject(MemberSerialization.OptIn)]
    
    public class ColumnMetadata : IColumnMetadata
    {
        private string _commentColumnName;
        private string _displayName;
        private bool _hidden;

        private ListColumn _excelColumn;
        private string _formula;
        private object _value;
        /// <summary>
        /// Columns start visible. BuildMetadata turns this off for OBJID, OBJVERSION and requested
        /// names. DataTableTo2DArray leaves out columns that are not visible.
        /// </summary>
        private bool _visibleInExcel = true;

        /// <summary>
        /// Leaves every field at its default, with VisibleInExcel true, and skips the name check
        /// that the other constructor runs.
        /// </summary>
        public ColumnMetadata()
        {
        }

        public ColumnMetadata(string originalColumnName, DataType dataType)
        {
            ColumnName = originalColumnName;
            FndType = dataType;

            // The properties are assigned first, but a null or empty name still throws
            // ArgumentException, so the half-built instance is never returned.
            if (string.IsNullOrEmpty(originalColumnName))
            {
                throw new ArgumentException(Constants.COLUMNNAMEREQUIRED_EX);
            }
        }

        /// <summary>
        /// GetDefaultValue and SetDefaultValue wrap ObjDefaultValue. DataTableTo2DArray prefers
        /// that value over the string DefaultValue when it fills empty cells.
        /// </summary>
        public object GetDefaultValue()
        {
            return ObjDefaultValue;
        }

        /// <summary>
        /// Use to keep track of columns that have must reload if changed
        /// </summary>
        [JsonProperty]
         public bool UnderSurveillance { get; set; }



        [JsonProperty]
        public string CommentColumnName
        {
            get
            {
                return _commentColumnName;
            }

            set
            {
                _commentColumnName = value;
            }
        }

        [JsonProperty]
        public bool VisibleInExcel
        {
            get
            {
                return _visibleInExcel;
            }

            set
            {
                _visibleInExcel = value;
            }
        }

        [JsonProperty]
        public string ColumnName { get; set; }

        [JsonProperty]
        public bool FormatAsDataType { get; set; }
        public void SetDefaultValue(object value)
        {
            ObjDefaultValue = value;
        }

        [JsonProperty]
        public string DisplayColumnName
        {
            get
            {
                using (new ApplicationAPI.WelralinSwitchCulture())
                {
                    try
                    {
                        // Lookup order: the linked Excel column's name when no display name is
                        // stored, then the stored display name, then ColumnName. Errors reading
                        // Excel are swallowed and fall through. Example: with 'Qty' stored and
                        // Excel header 'Quantity' it returns 'Qty'; with nothing stored it returns
                        // 'Quantity'.
                        if ((ExcelColumn != null) && (ExcelColumn.Name != null & string.IsNullOrEmpty(_displayName)))
                        {
                            return ExcelColumn.Name;
                        }
                    }
                    catch
                    {
                        //ignore
                    }

                    if (!string.IsNullOrEmpty(_displayName))
                    {
                        return _displayName;
                    }

                    return ColumnName;
                }
            }

            set
            {
                using (new ApplicationAPI.WelralinSwitchCulture())
                {
                    // The value is stored even when Excel is left alone. Only a visible, linked
                    // column gets a rename, and only to a non-empty, different name. Setting null
                    // or empty keeps the Excel header, which the getter then returns.
                    _displayName = value;

                    if (VisibleInExcel)
                    {
                        if ((ExcelColumn != null) && (ExcelColumn.Name != value) && !string.IsNullOrEmpty(value))
                        {
                            // Events are off during the rename so Excel change handlers do not
                            // react to it. The finally block turns them back on even if the rename
                            // throws.
                            try
                            {
                                ((_Application) ((_Application) Globals.Instance.ApplicationApi.Application()).Application).EnableEvents =
                                    false;
                                ExcelColumn.Name = value;
                            }
                            finally
                            {
                                ((_Application) ((_Application) Globals.Instance.ApplicationApi.Application()).Application)
                                    .EnableEvents = true;
                            }
                        }
                    }
                }
            }
        }

        [JsonProperty]
        public bool Hidden
        {
            get
            {
                return _hidden;
            }

            set
            {
                using (new ApplicationAPI.WelralinSwitchCulture())
                {
                    // The flag is stored first. EntireColumn.Hidden is written only when it
                    // differs, with events switched off as in DisplayColumnName.
                    _hidden = value;
                    if ((ExcelColumn != null) && ((bool) ExcelColumn.Range.EntireColumn.Hidden != value))
                    {
                        try
                        {
                            ((_Application) ((_Application) Globals.Instance.ApplicationApi.Application()).Application).EnableEvents
                                = false;
                            ExcelColumn.Range.EntireColumn.Hidden = value;
                        }
                        finally
                        {
                            ((_Application) ((_Application) Globals.Instance.ApplicationApi.Application()).Application).EnableEvents
                                = true;
                        }
                    }
                }
            }
        }

        [JsonProperty]
        public DataType FndType { get; set; }

        public ListColumn ExcelColumn
        {
            get
            {
                try
                {
                    if (_excelColumn != null)
                    {
                        return _excelColumn;
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                return null;
            }

            set
            {
                _excelColumn = value;
            }
        }

        [JsonProperty]
        public LovTarget Lov { get; set; }

        [JsonProperty]
        public string DefaultFormula
        {
            get
            {
                return _formula;
            }

            set
            {
                _formula = value;
            }
        }
        
        [JsonProperty]
        public object ObjDefaultValue
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Text form of the default. DataTableTo2DArray uses it only when ObjDefaultValue is null.
        /// </summary>
        [JsonProperty]
        public string DefaultValue { get; set; }

        [ComVisible(true)]
        public override string ToString()
        {
            return string.Format("Metadata:'{0}'",ColumnName);
        }
    }
}
#pragma warning restore 1591 //XML ON CLASSES
