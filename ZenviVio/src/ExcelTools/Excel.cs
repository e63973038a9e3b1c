/*
 * Exposes Excel workbook helpers to COM callers: sheet protection, visibility and deletion, row
 * and column hiding, comments, document properties, status bar text, lookups, formulas, and
 * loading database report results into hidden sheets. Every public method follows the same shape.
 * It clears the shared Result, works on MsExcelDocument or on a Worksheet or Range passed in, and
 * records success in Result.Success. On failure it puts a message in Result.Message and throws
 * WelralinException, and an outer catch logs the message and throws it again. Sheets can be given
 * as a Worksheet, a name string or a short index, and ranges as a Range or an address string. An
 * int index is rejected as a wrong reference.
 */
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Dictionary;
using ZenviVio.DB;
using ZenviVio.Properties;
using Att = ZenviVio.DB.DBHelper;
using PowerDict = ZenviVio.Dictionary;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Office;
using Exception = System.Exception;

namespace ZenviVio.ExcelTools
{
    /// <summary>
    /// AutoDual exposes the class members to late- and early-bound COM clients, and IExcel is
    /// declared as the event source interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BCC370DA-C523-47a8-A24E-64A7814638AF")]
    [ComSourceInterfaces(typeof(IExcel))]
    public sealed class Excel : PowerToolsBaseExcel, IExcel, IComInterface
    {
        #region Member Variables

        /// <summary>
        /// Counts status bar messages still waiting to be cleared. It is static, so it is shared by
        /// every Excel instance in the process.
        /// </summary>
        private static int _statusBarCount;

        #endregion

        #region Constructor
        /// <summary>
        /// Both branches build the application API from MsExcelApplication and throw if it is not
        /// an ExcelApi. Only when a global API already existed is MsExcelDocument taken from its
        /// current document. Otherwise methods that check MsExcelDocument throw until it is set.
        /// </summary>
        public Excel()
        {
            if (JaltaRix.Globals.Instance.ApplicationApi == null)
            {
                ExcelApi api = JaltaRix.Globals.Instance.CreateApplicationApi(MsExcelApplication) as ExcelApi;
                if (!(api is ExcelApi))
                {
                    throw new WelralinException("PowerTools can be used in Excel only.");
                }
            }
            else
            {
                ExcelApi api = JaltaRix.Globals.Instance.CreateApplicationApi(MsExcelApplication) as ExcelApi;
                if (!(api is ExcelApi))
                {
                    throw new WelralinException("PowerTools can be used in Excel only.");
                }
                // Reads the current document from the API that existed before this constructor
                // ran, not from the ExcelApi just created.
                MsExcelDocument = (Workbook)JaltaRix.Globals.Instance.ApplicationApi.CurrentDocument();
            }
        }
        #endregion

        #region Functions

        #region Sheet Functions
        /// <summary>
        /// Protects a sheet without a password or options; every Protect argument is Type.Missing.
        /// The sheet is resolved by object, name or short index.
        /// </summary>
        public bool ProtectSheet(object sheet)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws = null;
                    // Resolution rule shared by the sheet methods: a Worksheet is used as is, and
                    // a non-empty string or a short is looked up in MsExcelDocument.Sheets. Any
                    // other type, including int, fails with msgReferenceIsNotCorrect.
                    if (sheet is Worksheet)
                    {
                        ws = (Worksheet)sheet;
                    }
                    else
                    {
                        if (sheet is string || sheet is short)
                        {
                            if (string.IsNullOrEmpty(sheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                // The Sheets indexer throws for an unknown name or an out-of-range
                                // index, and that error is replaced with the not-found message.
                                ws = (Worksheet)MsExcelDocument.Sheets[sheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }
                    try
                    {
                        if (ws != null)
                        {
                            // With no password, anyone can later unprotect the sheet through Excel
                            // or UnprotectSheet.
                            ws.Protect(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                            Result.Success = true;
                        }
                        else
                        {
                            Result.Message = "Protecting sheet failed.\nReason: worksheet can not be null";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = string.Format("Protecting sheet failed.\nReason: {0}", ex.Message);
                        throw new WelralinException(Result.Message);
                    }

                }
                // Returns true on success. Every failure path throws instead of returning false.
                return Result.Success;
            }
            catch (Exception e)
            {
                // The outer catch logs the message and throws a new WelralinException carrying
                // only the message text.
                WelralinDebug.Instance.WriteLine("Throws an exception in ProtectSheet: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Removes protection using the same sheet resolution as ProtectSheet.
        /// </summary>
        public bool UnprotectSheet(object sheet)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws = null;
                    if (sheet is Worksheet)
                    {
                        ws = (Worksheet)sheet;
                    }
                    else
                    {
                        if (sheet is string || sheet is short)
                        {
                            if (string.IsNullOrEmpty(sheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Sheets[sheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }
                    try
                    {
                        if (ws != null)
                        {
                            // Passing no password only succeeds on sheets protected without one;
                            // otherwise Excel raises an error that is reported as a failure.
                            ws.Unprotect(Type.Missing);
                            Result.Success = true;
                        }
                        else
                        {
                            Result.Message = "Unprotecting sheet failed.\nReason: worksheet cannot be null";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = string.Format("Unprotecting sheet failed.\nReason: {0}", ex.Message);
                        throw new WelralinException(Result.Message);
                    }

                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in UnprotectSheet: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Checks by name only, ignoring case, and reports a miss in Result.Message instead of
        /// throwing.
        /// </summary>
        public bool SheetExist(string sheetName)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }

                    // Compares lower-cased names, so "Data" and "DATA" both match.
                    Result.Success = MsExcelDocument.Sheets.Cast<Worksheet>().Any(sh => sh.Name.ToLower() == sheetName.ToLower());
                    Result.Message = Result.Success ? string.Empty : string.Format("Sheet \"{0}\" doesn't exist", sheetName);
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in SheetExist: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Clears cell contents but keeps formatting and comments.
        /// </summary>
        public bool ClearSheet(object sheet)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws = null;
                    if (sheet is Worksheet)
                    {
                        ws = (Worksheet)sheet;
                    }
                    else
                    {
                        if (sheet is string || sheet is short)
                        {
                            if (string.IsNullOrEmpty(sheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                ws =  (Worksheet)MsExcelDocument.Sheets[sheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }

                    if (ws != null)
                    {
                        // ClearContents on UsedRange empties values and formulas only in the used
                        // area.
                        ws.UsedRange.ClearContents();
                        Result.Success = true;
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in ClearSheet: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Adds a sheet at Excel's default position. A null or empty name keeps the name Excel
        /// assigns.
        /// </summary>
        public bool CreateSheet(string sheetName)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        // The four Missing arguments let Excel pick the position and add a single
                        // worksheet.
                        Worksheet ws = (Worksheet)MsExcelDocument.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        // Renaming to a name already in use throws, and the error is reported as a
                        // failure to add. The new sheet has already been added at that point.
                        if (!string.IsNullOrEmpty(sheetName))
                        {
                            ws.Name = sheetName;
                        }
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = string.Format("Sheet impossible to add.\nReason: {0}", e.Message);
                        throw new WelralinException(Result.Message);
                    }
                }
                return Result.Success;

            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in CreateSheet: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Reports whether a name or short index resolves in MsExcelDocument.Sheets. It returns
        /// false for every other type, including Worksheet objects.
        /// </summary>
        private bool SheetExists(object sheet)
        {
            if (sheet is string || sheet is short)
            {
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        // Only the success or failure of the indexer matters; the sheet itself is
                        // not used.
                        object existingSheet = MsExcelDocument.Sheets[sheet];
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes a sheet given as a Worksheet, name or short index, with Excel's confirmation
        /// prompt turned off. A name or index that does not exist returns true without changing
        /// anything.
        /// </summary>
        public bool DeleteSheet(object sheet)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    if (sheet == null)
                    {
                        Result.Message = "Worksheet cannot be null";
                        throw new WelralinException(Result.Message);
                    }

                    if (sheet is Worksheet)
                    {
                        Worksheet ws = (Worksheet)sheet;
                        string wsName = ws.Name;
                        try
                        {
                            if (MsExcelDocument == null)
                            {
                                // If no document is set, it is taken from the sheet's parent so
                                // that DisplayAlerts can be reached.
                                MsExcelDocument = (Workbook)ws.Parent;
                            }
                            // Turning DisplayAlerts off stops Delete from asking the user to
                            // confirm. It is turned back on after deletion and in the catch.
                            MsExcelDocument.Application.DisplayAlerts = false;
                            // The sheet is hidden before it is deleted. Excel refuses to hide the
                            // last visible sheet, so that case fails here.
                            ws.Visible = XlSheetVisibility.xlSheetHidden;
                            ws.Delete();
                            MsExcelDocument.Application.DisplayAlerts = true;
                            Result.Success = true;
                        }
                        catch (Exception e)
                        {
                            // Restores alerts on failure so Excel is not left with prompts turned
                            // off.
                            if (MsExcelDocument != null)
                            {
                                MsExcelDocument.Application.DisplayAlerts = true;
                            }
                            Result.Message = string.Format("Deleting of sheet \"{0}\" failed.\nReason: {1}",
                                wsName, e.Message);
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else if (sheet is string || sheet is short)
                    {
                        if (string.IsNullOrEmpty(sheet.ToString()))
                        {
                            Result.Message = "Worksheet name or index cannot be null or empty";
                            throw new WelralinException(Result.Message);
                        }
                        try
                        {
                            // A name or index that does not exist is treated as already deleted.
                            if (!SheetExists(sheet))
                            {
                                // Returns true while Result.Success stays false, so callers
                                // checking Result can tell that nothing was deleted.
                                return true;
                            }
                            Worksheet ws = (Worksheet)MsExcelDocument.Sheets[sheet];
                            ws.Visible = XlSheetVisibility.xlSheetHidden;
                            MsExcelDocument.Application.DisplayAlerts = false;
                            ws.Delete();
                            MsExcelDocument.Application.DisplayAlerts = true;
                            Result.Success = true;
                        }
                        catch (Exception e)
                        {
                            if (MsExcelDocument != null)
                            {
                                MsExcelDocument.Application.DisplayAlerts = true;
                            }
                            Result.Message = string.Format("Deleting of sheet \"{0}\" failed.\nReason: {1}",
                                sheet, e.Message);
                            throw new WelralinException(Result.Message);
                        }
                        // Restores alerts again on the success path of the name or index branch.
                        if (MsExcelDocument != null)
                        {
                            MsExcelDocument.Application.DisplayAlerts = true;
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in DeleteSheet: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Makes every sheet in the workbook visible, including very hidden ones, then activates
        /// the sheet that was active before.
        /// </summary>
        public bool UnhideAllSheets()
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        if (MsExcelDocument == null)
                        {
                            Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                            throw new WelralinException(Result.Message);
                        }
                        // The active sheet is captured first so focus can return to it after the
                        // visibility changes.
                        Worksheet activeSheet = (Worksheet)MsExcelDocument.ActiveSheet;
                        foreach (
                            Worksheet ws in MsExcelDocument.Sheets
                            )
                        {
                            ws.Visible = XlSheetVisibility.xlSheetVisible;
                        }
                        // Reactivates the original sheet, so the user's view does not move.
                        activeSheet.Activate();
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = string.Format("Changing visibility of sheets failed.\nReason: {0}", e.Message);
                        throw new WelralinException(Result.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in UnhideAllSheets: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Hides a sheet, but only when at least one other sheet stays visible.
        /// </summary>
        public bool HideSheet(object sheet)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws;
                    if (sheet is Worksheet)
                    {
                        ws = (Worksheet)sheet;
                    }
                    else
                    {
                        if (sheet is string || sheet is short)
                        {
                            if (string.IsNullOrEmpty(sheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Sheets[sheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }

                    if (ws == null)
                    {
                        Result.Message = "Sheet cannot be null";
                        throw new WelralinException(Result.Message);
                    }

                    // Counts the other sheets that are fully visible, comparing names without
                    // case. Example: with Sheet1 visible and Sheet2 hidden, hiding Sheet1 gives a
                    // count of 0 and the call aborts.
                    if (((Workbook)ws.Parent).SheetsToList()
                        .Count(wsh => wsh.Visible == XlSheetVisibility.xlSheetVisible &&
                        wsh.Name.ToLower() != ws.Name.ToLower()) == 0)
                    {
                        Result.Message = "At least one sheet have to be visible. Operation was aborted.";
                        throw new WelralinException(Result.Message);
                    }

                    // Uses the normal hidden state, so the sheet can still be unhidden from
                    // Excel's interface.
                    ws.Visible = XlSheetVisibility.xlSheetHidden;
                    Result.Success = true;
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in HideSheet: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Hides the whole column that contains row 1 of colRef. colRef can be a column number or
        /// letters, so 3 or "C" both hide column C.
        /// </summary>
        public void HideColumn(object sheet, object colRef)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws = null;
                    if (sheet is Worksheet)
                    {
                        ws = (Worksheet)sheet;
                    }
                    else
                    {
                        if (sheet is string || sheet is short)
                        {
                            if (string.IsNullOrEmpty(sheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Sheets[sheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }

                    try
                    {
                        // If the reference does not resolve, no column is hidden and
                        // Result.Success stays false without an error.
                        if (ws != null)
                        {
                            ((Microsoft.Office.Interop.Excel.Range) ws.Cells[1, colRef]).EntireColumn.Hidden = true;
                            Result.Success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in HideColumn: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Reverses HideColumn for one column, with the same sheet resolution and colRef forms.
        /// </summary>
        public void UnhideColumn(object sheet, object colRef)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws = null;
                    if (sheet is Worksheet)
                    {
                        ws = (Worksheet)sheet;
                    }
                    else
                    {
                        if (sheet is string || sheet is short)
                        {
                            if (string.IsNullOrEmpty(sheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Sheets[sheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }

                    try
                    {
                        if (ws != null)
                        {
                            ((Microsoft.Office.Interop.Excel.Range) ws.Cells[1, colRef]).EntireColumn.Hidden = false;
                            Result.Success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in UnhideColumn: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Unhides every column on the sheet in one call.
        /// </summary>
        public bool UnhideColumns(object sheet)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws;
                    if (sheet is Worksheet)
                    {
                        ws = (Worksheet)sheet;
                    }
                    else
                    {
                        if (sheet is string || sheet is short)
                        {
                            if (string.IsNullOrEmpty(sheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Sheets[sheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }

                    try
                    {
                        if (ws != null)
                        {
                            // EntireColumn over all cells covers every column, so no loop is
                            // needed.
                            ws.Cells.EntireColumn.Hidden = false;
                            Result.Message = "All columns are visible";
                            Result.Success = true;
                        }
                        else
                        {
                            Result.Message = "Sheet doesn't exist";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        Result.Message = string.Format("Showing columns failed.\nReason: {0}", e.Message);
                        // Result.Message gets the formatted reason, while the exception carries
                        // only the raw message.
                        throw new WelralinException(e.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in UnhideColumns: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Unhides every row on the sheet by setting Hidden to false across all cells.
        /// </summary>
        public bool UnhideRows(object worksheet)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws;
                    if (worksheet is Worksheet)
                    {
                        ws = (Worksheet)worksheet;
                    }
                    else
                    {
                        if (worksheet is string || worksheet is short)
                        {
                            if (string.IsNullOrEmpty(worksheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Sheets[worksheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }

                    try
                    {
                        if (ws != null)
                        {
                            // EntireRow over all cells covers every row on the sheet.
                            ws.Cells.EntireRow.Hidden = false;
                            Result.Success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in UnhideRows: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Makes one sheet fully visible. This also works for very hidden sheets.
        /// </summary>
        public void UnhideSheet(object worksheet)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Worksheet ws = null;
                    if (worksheet is Worksheet)
                    {
                        ws = (Worksheet)worksheet;
                    }
                    else
                    {
                        if (worksheet is string || worksheet is short)
                        {
                            if (string.IsNullOrEmpty(worksheet.ToString()))
                            {
                                Result.Message = "Sheet name or index cannot be empty";
                                throw new WelralinException(Result.Message);
                            }
                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Sheets[worksheet];
                            }
                            catch
                            {
                                Result.Message = "Sheet with given name or index was not found";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                    }

                    try
                    {
                        if (ws != null)
                        {
                            ws.Visible = XlSheetVisibility.xlSheetVisible;
                            Result.Success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Deletes every worksheet row touched by a table, a range, a table display name or a range
        /// address. Cells outside the target in those rows are lost too.
        /// </summary>
        public bool DeleteEntireRows(object tableOrRange)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        if (tableOrRange == null)
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                        // A table's Range includes its header row, so the header row is deleted as
                        // well.
                        if (tableOrRange.IsListObject())
                        {
                            Microsoft.Office.Interop.Excel.Range rng = ((ListObject)tableOrRange).Range;
                            rng.EntireRow.Delete(XlDeleteShiftDirection.xlShiftUp);
                        }
                        else if (tableOrRange.IsRange())
                        {
                            Microsoft.Office.Interop.Excel.Range rng = (Microsoft.Office.Interop.Excel.Range)tableOrRange;
                            rng.EntireRow.Delete(XlDeleteShiftDirection.xlShiftUp);
                        }
                        else if (tableOrRange is string)
                        {
                            // Table names are matched exactly, including case, against
                            // DisplayName. If no table matches, the string is tried as a range
                            // address.
                            ListObject listObject = (from ListObject table in MsExcelDocument.Tables()
                                                     where table.DisplayName == tableOrRange.ToString()
                                                     select table).SingleOrDefault();
                            if (listObject != null)
                            {
                                Microsoft.Office.Interop.Excel.Range rng = listObject.Range;
                                rng.EntireRow.Delete(XlDeleteShiftDirection.xlShiftUp);
                            }
                            else
                            {
                                try
                                {
                                    // Rows below shift up, so ranges held by the caller that point
                                    // below the deleted block now point to different cells.
                                    Microsoft.Office.Interop.Excel.Range rng = MsExcelDocument.Range(tableOrRange.ToString());
                                    rng.EntireRow.Delete(XlDeleteShiftDirection.xlShiftUp);
                                }
                                catch (Exception ex)
                                {
                                    throw new WelralinException(ex.Message);
                                }
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = string.Format("Deleting entire rows failed.\nReason: {0}", e.Message);
                        throw new WelralinException(Result.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }
        #endregion

        #region Custom Functions
        /// <summary>
        /// Reports whether a database session exists or can be opened.
        /// </summary>
        public bool IsLogonPossible()
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        DB.DB db = new DB.DB();
                        // LogOn is called only when LoggedOn is false, because the || stops at the
                        // first true value.
                        Result.Success = db.LoggedOn || db.LogOn();
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        #endregion

        #region Table Functions
        /// <summary>
        /// Deletes table rows below the filled data, using mandatoryColumnName to decide which rows
        /// count as data.
        /// </summary>
        public bool DeleteEntireEmptyRows(object table, string mandatoryColumnName)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    ListObject tbl;
                    if (table is ListObject)
                    {
                        tbl = (ListObject)table;
                    }
                    else if (table is string)
                    {
                        // The table name is matched ignoring case against Name, unlike
                        // DeleteEntireRows, which matches DisplayName exactly. SingleOrDefault
                        // returns null when no table matches.
                        tbl = (from ListObject t in MsExcelDocument.Tables()
                               where t.Name.ToLower() == table.ToString().ToLower()
                               select t).SingleOrDefault();
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        if (tbl == null)
                        {
                            Result.Message = Resources.tableNull;
                            throw new WelralinException(Result.Message);
                        }
                        // The Table helper is bound to the current workbook before it is
                        // initialised with the table's name.
                        Table myTable = new Table();
                        if (myTable.CurrentDocument == null)
                        {
                            myTable.CurrentDocument = MsExcelDocument;
                        }
                        myTable.Initialize(tbl.Name);
                        int dataRows = myTable.DataRowCount(mandatoryColumnName);
                        // Nothing is deleted when DataRowCount returns 0 or 10000 or more.
                        if (dataRows > 0 && dataRows < 10000)
                        {
                            // Example: if StartRow is 5 and DataRowCount returns 3, firstEmptyRow
                            // is 9. If LastDataRow is 12, worksheet rows 9 through 12 are deleted.
                            int firstEmptyRow = myTable.StartRow + dataRows + 1;
                            int lastDataRow = myTable.LastDataRow;
                            if (lastDataRow >= firstEmptyRow)
                            {
                                // Column A is used only to address whole rows. EntireRow removes
                                // full worksheet rows, including cells outside the table.
                                tbl.Range.Worksheet.Range["$A$" + firstEmptyRow, "$A$" + lastDataRow].EntireRow.Delete(Type.Missing);
                            }
                        }
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        #endregion

        #region Formula Functions
        /// <summary>
        /// Wraps a cell's formula so that an error result is replaced by a replacement value.
        /// Nothing changes while the cell has no error.
        /// </summary>
        public bool HideError(object cell, object replacement)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        if (MsExcelDocument == null)
                        {
                            Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                            throw new WelralinException(Result.Message);
                        }
                        Microsoft.Office.Interop.Excel.Range rng;
                        if (cell is Microsoft.Office.Interop.Excel.Range)
                        {
                            rng = (Microsoft.Office.Interop.Excel.Range)cell;
                        }
                        else if (cell is string)
                        {
                            rng = MsExcelDocument.Range(cell.ToString());
                            if(rng == null)
                            {
                                Result.Message = "Range address is not correct";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }
                        // The rewrite happens only when the range evaluates to an error at this
                        // moment.
                        if (MsExcelDocument.Application.WorksheetFunction.IsError(rng))
                        {
                            bool isNamedRange = false;
                            // A null or empty replacement becomes an empty string, which later
                            // gives "" in the formula.
                            if (string.IsNullOrEmpty(replacement.ToString()))
                            {
                                replacement = string.Empty;
                            }
                            else if (replacement.ToString().StartsWith("="))
                            {
                                // A replacement starting with "=" is written without quotes. If it
                                // names a defined name, the leading "=" is dropped first, so
                                // "=Rate" becomes Rate.
                                isNamedRange = true;
                                // Defined names are looked up in the application's active
                                // workbook, ignoring case.
                                if (rng.Worksheet.Application.ActiveWorkbook.DefinedNames().Any(
                                    n => n.Name.ToLower() == replacement.ToString().ToLower().Remove(0, 1)))
                                {
                                    replacement = replacement.ToString().Remove(0, 1);
                                }
                            }
                            // Drops only the leading "=" of the existing formula. Example:
                            // "=A1/B1" becomes "A1/B1".
                            string oldFormulaOntent = rng.Formula.ToString().Remove(0, 1);
                            // Text replacements are quoted. Example: with replacement 0 as text,
                            // =A1/B1 becomes =IF(ISERROR(A1/B1),"0",A1/B1). With Rate, it becomes
                            // =IF(ISERROR(A1/B1),Rate,A1/B1).
                            string newFormula = "=IF(ISERROR(" + oldFormulaOntent + "),"
                                                + (replacement is string && !isNamedRange ?
                                                "\"" + replacement + "\"" : replacement?.ToString()) +
                                                "," + oldFormulaOntent + ")";
                            rng.Formula = newFormula;
                            // If the cell still shows an error, the formula is written again with
                            // the replacement quoted as text.
                            if (MsExcelDocument.Application.WorksheetFunction.IsError(cell))
                            {
                                rng.Formula = "=IF(ISERROR(" + oldFormulaOntent + "),\"" + replacement + "\","
                                              + oldFormulaOntent + ")";
                            }
                            Result.Success = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }
        #endregion

        #region Comments
        /// <summary>
        /// Returns the comment text of the first cell of the range, or an empty string when that
        /// cell has no comment.
        /// </summary>
        public string GetComment(object cell, bool supressAuthorName)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();
                    Microsoft.Office.Interop.Excel.Range rng;
                    if (cell is Microsoft.Office.Interop.Excel.Range)
                    {
                        rng = (Microsoft.Office.Interop.Excel.Range)cell;
                    }
                    else if (cell is string)
                    {
                        rng = MsExcelDocument.Range(cell.ToString());
                        if (rng == null)
                        {
                            Result.Message = "Range address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }

                    try
                    {
                        // Only the top-left cell is read, even when a larger range is passed.
                        Microsoft.Office.Interop.Excel.Range arange = (Microsoft.Office.Interop.Excel.Range)rng.Cells[1, 1];
                        if (arange.Comment != null)
                        {
                            // When the author name is suppressed, StripComment does the work and
                            // clears and refills Result itself.
                            return supressAuthorName ? StripComment(arange) :
                                arange.Comment.Text(Type.Missing, Type.Missing, Type.Missing);
                        }
                        return string.Empty;
                    }
                    catch (Exception e)
                    {
                        throw new WelralinException(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Replaces the comment on the first cell of the range, hides it, sizes its box to fit the
        /// text, and bolds the first line.
        /// </summary>
        public void SetComment(object cell, string text)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();
                    Microsoft.Office.Interop.Excel.Range rng;
                    if (cell is Microsoft.Office.Interop.Excel.Range)
                    {
                        rng = (Microsoft.Office.Interop.Excel.Range)cell;
                    }
                    else if (cell is string)
                    {
                        rng = MsExcelDocument.Range(cell.ToString());
                        if (rng == null)
                        {
                            Result.Message = "Range address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }

                    try
                    {
                        Microsoft.Office.Interop.Excel.Range arange = (Microsoft.Office.Interop.Excel.Range)rng.Cells[1, 1];
                        // Any existing comment is removed first, because AddComment fails on a
                        // cell that already has one.
                        arange.ClearComments();
                        arange.AddComment(text);
                        // The comment stays hidden until the cell is hovered.
                        arange.Comment.Visible = false;
                        using (
                            Form form = new Form())
                        {
                            // A temporary Form supplies a Graphics object for measuring text in
                            // points, the unit Excel uses for shape sizes.
                            using (Graphics mg = form.CreateGraphics())
                            {
                                mg.PageUnit = GraphicsUnit.Point;
                                // Measured in 9 pt Tahoma; the box size assumes the comment is
                                // shown in that font.
                                SizeF siz = mg.MeasureString(text, new Font("Tahoma", 9));
                                // Text wider than 200 pt is measured again wrapped at 200 pt, so
                                // the height allows for the extra lines.
                                if (siz.Width > 200)
                                    siz = mg.MeasureString(text, new Font("Tahoma", 9), 200);
                                // Example: text 120 pt wide with a 3 pt left margin gives a width
                                // of 126. Anything measured at 180 pt or more gets a fixed width
                                // of 200.
                                arange.Comment.Shape.Width = siz.Width < 180 ? siz.Width + arange.Comment.Shape.TextFrame.MarginLeft * 2 : 200;
                                // Height is the measured height plus top and bottom margins,
                                // taking both as MarginTop.
                                arange.Comment.Shape.Height = siz.Height + arange.Comment.Shape.TextFrame.MarginTop * 2;
                            }
                        }
                        if (text.Contains("\n"))
                        {
                            // Characters is 1-based. Example: "Title\nBody" has its newline at
                            // 0-based index 5, so characters 1 to 5, "Title", become bold.
                            arange.Comment.Shape.TextFrame.Characters(1, text.IndexOf("\n", StringComparison.Ordinal)).Font.Bold = true;
                        }
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Kept for existing callers and forwards to ClearComments.
        /// </summary>
        [Obsolete("Use method ClearComments instead of this method")]
        public void ClearComment(Microsoft.Office.Interop.Excel.Range cell)
        {
            ClearComments(cell);
        }

        /// <summary>
        /// Removes all comments in the range and also removes its fill, so cell shading is lost
        /// along with the comments.
        /// </summary>
        public void ClearComments(object range)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();
                    Microsoft.Office.Interop.Excel.Range rng;
                    if (range is Microsoft.Office.Interop.Excel.Range)
                    {
                        rng = (Microsoft.Office.Interop.Excel.Range)range;
                    }
                    else if (range is string)
                    {
                        rng = MsExcelDocument.Range(range.ToString());
                        if (rng == null)
                        {
                            Result.Message = "Range address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        rng.ClearComments();
                        // Pattern none removes the interior fill. The two tint resets return the
                        // shading values to neutral.
                        rng.Interior.Pattern = XlPattern.xlPatternNone;
                        rng.Interior.TintAndShade = 0;
                        rng.Interior.PatternTintAndShade = 0;
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Returns the first cell's comment text with every "Author:" label removed, along with the
        /// newline that follows it.
        /// </summary>
        public string StripComment(object cell)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Microsoft.Office.Interop.Excel.Range rng;
                    if (cell is Microsoft.Office.Interop.Excel.Range)
                    {
                        rng = (Microsoft.Office.Interop.Excel.Range)cell;
                    }
                    else if (cell is string)
                    {
                        rng = MsExcelDocument.Range(cell.ToString());
                        if (rng == null)
                        {
                            Result.Message = "Range address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        // Only the top-left cell of the range is used.
                        Microsoft.Office.Interop.Excel.Range arange = (Microsoft.Office.Interop.Excel.Range)rng.Cells[1, 1];
                        if (arange.Comment != null)
                        {
                            StringBuilder comment = new StringBuilder(arange.Comment.Text(Type.Missing, Type.Missing, Type.Missing));
                            // Repeats until no "Author:" text remains, so every author label is
                            // removed.
                            while (comment.ToString().Contains(arange.Comment.Author + ":"))
                            {
                                int length = arange.Comment.Author.Length + 1;
                                int index = comment.ToString().IndexOf(arange.Comment.Author, StringComparison.Ordinal);
                                // The window covers the name, the colon and one more character. If
                                // that character is a newline, it is removed too. Example: author
                                // Ann and text "Ann:\nHello" give "Hello".
                                if (comment.ToString(index, length + 1).Contains("\n"))
                                {
                                    length += 1;
                                }
                                // Removes the name and colon, and the trailing newline when one
                                // was found.
                                comment.Remove(index, length);
                            }
                            Result.Success = true;
                            return comment.ToString();
                        }
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                // Reached when the cell has no comment. Result.Success is already true, so an
                // empty result here is not an error.
                return string.Empty;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Sets a document property through the application API, adding it as a string property
        /// when it does not exist yet. An existing property keeps its type and only gets the new
        /// value.
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();
                    try
                    {
                        if (MsExcelDocument == null)
                        {
                            Result.Message = "Addin is not loaded successfully. Operation will be aborted";
                            throw new WelralinException(Result.Message);
                        }
                        WelralinDocumentProperties properties = JaltaRix.Globals.Instance.ApplicationApi.CurrentDocumentInfo().PropertiesList; 
                        WelralinDocProperty property = properties.PropertyCollection.Item(propertyName);
                        // Item returns null for an unknown name, which is how a new property is
                        // detected.
                        if (property == null)
                        {
                            property = new WelralinDocProperty(propertyName, value, WELRALINDocPropType.StringType, false);
                            properties.PropertyCollection.Add(property);
                        }
                        else
                        {
                            property.Value = value;
                        }
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Returns a document property's value as text, or an empty string with Result.Success
        /// false when the property does not exist.
        /// </summary>
        public string GetProperty(string propertyName)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();
                    try
                    {
                        if (MsExcelDocument == null)
                        {
                            Result.Message = "Addin is not loaded successfully. Operation will be aborted";
                            throw new WelralinException(Result.Message);
                        }
                        WelralinDocProperty property = JaltaRix.Globals.Instance.ApplicationApi.CurrentDocumentInfo().PropertiesList.PropertyCollection.Item(propertyName);
                        if (property != null)
                        {
                            Result.Success = true;
                            return property.Value.ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }
        #endregion

        #region Status Bar

        /// <summary>
        /// Shows text in Excel's status bar and clears it after a delay. It returns the number of
        /// seconds actually used.
        /// </summary>
        public int StatusBarText(string statusText, int secondsToDisplay)
        {
            try
            {
                using (new WelralinSwitchCulture())
                {
                    int dispSeconds = 10;
                    try
                    {
                        if (MsExcelDocument == null)
                        {
                            Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                            throw new WelralinException(Result.Message);
                        }
                        // Delays outside 1 to 120 fall back to 10. Example: 0 or 300 give 10 and
                        // 45 gives 45.
                        if (secondsToDisplay <= 0 || secondsToDisplay > 120)
                        {
                            dispSeconds = 10;
                        }
                        else
                        {
                            dispSeconds = secondsToDisplay;
                        }

                        // The text appears at once; only the clearing is delayed.
                        MsExcelDocument.Application.StatusBar = statusText;

                        using (BackgroundWorker bgWorker = new BackgroundWorker())
                        {
                            // The counter goes up before the worker starts, so a message that
                            // finishes early does not clear a newer one.
                            Interlocked.Increment(ref _statusBarCount);
                            bgWorker.DoWork += WorkerDoWork;
                            bgWorker.RunWorkerCompleted += WorkerRunWorkerCompleted;
                            // The delay is passed in milliseconds. WorkerDoWork sleeps for that
                            // long on a worker thread.
                            bgWorker.RunWorkerAsync(dispSeconds * 1000);
                        }
                        Result.Success = true;
                        return dispSeconds;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Clears the status bar only when the last pending message finishes. Example: calls at 0 s
        /// and 5 s, both lasting 10 s, take the counter from 2 to 1 at 10 s with no clearing, then
        /// to 0 at 15 s, when the bar is cleared.
        /// </summary>
        void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Decrement returns the new count. Any value other than zero means a later message
                // is still showing.
                if (Interlocked.Decrement(ref _statusBarCount) != 0)
                {
                    return;
                }
                using (new WelralinSwitchCulture())
                {
                    MsExcelDocument.Application.StatusBar = string.Empty;
                }
            }
            catch (Exception e1)
            {
                WelralinDebug.Instance.WriteLine("Unable to clear status bar from PowerTools.\nReason: " + e1.Message);
            }
        }

        /// <summary>
        /// Waits for the milliseconds passed as the worker argument. The completion handler then
        /// does the clearing.
        /// </summary>
        void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Thread.Sleep((int)e.Argument);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Writes status text into the cell given by appProp.StatusTextPosition on the sheet
        /// appProp.SheetName, coloured by the TextColor value. Nothing is written when the position
        /// is empty or the sheet is missing.
        /// </summary>
        public void SetApplicStatusText(PowerDict.ApplicProperties appProp, string statusText, TextColor color)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        if (MsExcelDocument == null)
                        {
                            Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                            throw new WelralinException(Result.Message);
                        }
                        if (!string.IsNullOrEmpty(appProp.StatusTextPosition))
                        {
                            // The sheet name is matched ignoring case. SingleOrDefault yields null
                            // when no sheet matches, leaving Result.Success false without an
                            // error.
                            Worksheet worksheet = MsExcelDocument.Sheets.Cast<Worksheet>().SingleOrDefault(
                                sh => sh.Name.ToLower() == appProp.SheetName.ToLower());
                            if (worksheet != null)
                            {
                                Microsoft.Office.Interop.Excel.Range rng = worksheet.Range[appProp.StatusTextPosition];
                                rng.Value2 = statusText;
                                // EnumToAttrTextColor turns the TextColor value into the colour
                                // value assigned to the font.
                                rng.Font.Color = Att.EnumToAttrTextColor(color);
                                Result.Success = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Hands the status bar back to Excel, removing any text set by StatusBarText.
        /// </summary>
        public void ClearStatusBar()
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        // Setting StatusBar to false restores Excel's own status messages, which
                        // an empty string does not do.
                        MsExcelDocument.Application.StatusBar = false;
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                Result.Message = e.Message;
                throw new WelralinException(Result.Message);
            }
        }

        #endregion

        #region Value Retreiver
        /// <summary>
        /// Returns the value in column lookupColumnIndex of the first row whose first column
        /// exactly equals indexValue, using Excel's VLOOKUP.
        /// </summary>
        public object GetLookupValue(object indexValue, object range, int lookupColumnIndex)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        if (MsExcelDocument == null)
                        {
                            Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                            throw new WelralinException(Result.Message);
                        }
                        int index;
                        // Integer-looking keys are turned into numbers so they match numeric
                        // cells. Example: "42" becomes 42 and "007" becomes 7.
                        if (int.TryParse(indexValue.ToString(), out index))
                        {
                            indexValue = index;
                        }
                        Microsoft.Office.Interop.Excel.Range rng;
                        if (range is Microsoft.Office.Interop.Excel.Range)
                        {
                            rng = (Microsoft.Office.Interop.Excel.Range)range;
                        }
                        else if (range is string)
                        {
                            rng = MsExcelDocument.Range(range.ToString());
                            if (rng == null)
                            {
                                Result.Message = "Range address is not correct";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }

                        // The false argument asks for an exact match. A key that is not found
                        // makes VLookup throw, and that is reported as a failure.
                        object value = MsExcelDocument.Application.WorksheetFunction.VLookup(indexValue, rng, lookupColumnIndex, false);
                        Result.Success = true;
                        return value;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }
        #endregion

        #region Setting Formula
        /// <summary>
        /// Hidden from COM; .NET callers get the shared Result holder back instead of an
        /// exception-only outcome.
        /// </summary>
        [ComVisible(false)]
        public ResultHolder SetFormula(object cell, string formula)
        {            
            SetCellFormula(cell, formula);            
            return Result;
        }

        /// <summary>
        /// Writes a formula into a range, converting ';' separators to ',' and apostrophes to
        /// double quotes, and adding a leading '=' when it is missing.
        /// </summary>
        public void SetCellFormula(object cell, string formula)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    Microsoft.Office.Interop.Excel.Range rng;
                    if (cell is Microsoft.Office.Interop.Excel.Range)
                    {
                        rng = (Microsoft.Office.Interop.Excel.Range)cell;
                    }
                    else if (cell is string)
                    {
                        rng = MsExcelDocument.Range(cell.ToString());
                        if (rng == null)
                        {
                            Result.Message = "Range address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        // Example: "SUM(A1;A2)" becomes "=SUM(A1,A2)" and "IF(A1>0;'yes';'no')"
                        // becomes "=IF(A1>0,"yes","no")". Every ';' and apostrophe is replaced,
                        // including those inside text.
                        rng.Formula = formula.TrimStart().StartsWith("=") ? formula.Replace(";", ",").Replace("'", "\"") : "=" + formula.Replace(";", ",").Replace("'", "\"");
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }
        #endregion

        #region Reports
        /// <summary>
        /// Runs a report stored in the QUICK_REPORT table, identified by category and description.
        /// The result is written with a header row into a hidden sheet named after the report, and
        /// the three workbook names are set. Returns the address of the written block.
        /// </summary>
        public string LoadReportData(string categoryName, string reportName, object reportParameters, int startRowIndex = 1)
        {
            try
            {
                Result.Clear();
                string result = string.Empty;
                // Both names are needed to find the report row, so an empty one fails before any
                // database work.
                if (string.IsNullOrEmpty(categoryName) ||
                    string.IsNullOrEmpty(reportName))
                {
                    Result.Message = "CategoryName or ReportName cannot be empty";
                    throw new WelralinException(Result.Message);
                }
                using (new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        using (new WelralinSwitchGlobalCursor(false))
                        {
                            DB.DB db = new DB.DB();
                            // A new session is opened for every call, and failure to log on stops
                            // the load.
                            if (!db.LogOn())
                            {
                                Result.Message = "Unable connect to database. LogOn failed";
                                throw new WelralinException(Result.Message);
                            }
                            WelralinDataAccess ada = new WelralinDataAccess(JaltaRix.Globals.AGlobal._gConnection, 0);
                            // Apostrophes in the names are doubled so they stay inside the SQL
                            // string literals.
                            string query =
                                $"SELECT * FROM {JaltaRix.Globals.AGlobal._gConnection.AppOwner}.QUICK_REPORT WHERE CATEGORY_DESCRIPTION = '{categoryName.Replace("'", "''")}' AND DESCRIPTION = '{reportName.Replace("'", "''")}'";
                            DataTable dt = ada.RunSQLQuery(query);
                            if (!ada.DataAccess._result.Success)
                            {
                                Result.Message = ada.DataAccess._result.LastErrorMessage;
                                throw new WelralinException(Result.Message);
                            }
                            if (dt.Rows.Count == 0)
                            {
                                Result.Message = "Report was not found";
                                throw new WelralinException(Result.Message);
                            }
                            // Only the first matching report row is used. Its SQL_EXPRESSION is
                            // the query template.
                            StringBuilder sqlCommand = new StringBuilder(dt.Rows[0]["SQL_EXPRESSION"].ToString());

                            // A '&' in the template marks placeholders, and then parameters are
                            // required.
                            if (sqlCommand.ToString().Contains('&'))
                            {
                                // reportParameters must be a string[,] of name and value pairs;
                                // any other type makes the cast throw. Length counts every element
                                // of the 2-D array.
                                string[,] parameters = (string[,])reportParameters;
                                if (parameters == null || parameters.Length == 0)
                                {
                                    Result.Message = "Report requires parameters";
                                    throw new WelralinException(Result.Message);
                                }
                                // Placeholders are '&' followed by letters or underscores. Each
                                // match is replaced by the value of the parameter with the same
                                // name.
                                foreach (
                                    Match match in
                                    Regex.Matches(sqlCommand.ToString(), @"&[a-zA-Z_]+").Cast<Match>().Distinct().ToList()
                                        )
                                {
                                    string replacement = null;
                                    for (int i = 0; i < parameters.GetLength(0); i++)
                                    {
                                        // Names are compared without case and without the '&'.
                                        // Example: row {"region","EU"} fills &REGION, and the
                                        // value goes into the SQL as raw text.
                                        if (match.Value.ToUpper().Replace("&", string.Empty) == parameters[i, 0].ToUpper())
                                        {
                                            replacement = parameters[i, 1];
                                            break;
                                        }
                                    }
                                    if (replacement != null)
                                    {
                                        // Replaces every occurrence of the placeholder text, not
                                        // only this match. Placeholders without a parameter are
                                        // left in place.
                                        sqlCommand.Replace(match.Value, replacement);
                                    }
                                }
                            }
                            // Any '&' still left becomes '@', and ".." becomes ".".
                            sqlCommand.Replace('&', '@').Replace("..", ".");

                            dt = ada.RunSQLQuery(sqlCommand.ToString());
                            if (!ada.DataAccess._result.Success)
                            {
                                Result.Message =
                                    $"Please, check report's query:\n{sqlCommand}\nError:\n{ada.DataAccess._result.LastErrorMessage}";
                                throw new WelralinException(Result.Message);
                            }
                            // One extra row holds the column names. Example: 3 data rows and 2
                            // columns make a 4 × 2 array.
                            int rowCount = dt.Rows.Count + 1;
                            int colCount = dt.Columns.Count;
                            object[,] dataArray = new object[rowCount, colCount];
                            for (int i = 0; i < colCount; i++)
                            {
                                dataArray[0, i] = dt.Columns[i].ColumnName;
                            }

                            for (int i = 1; i < rowCount; i++)
                            {
                                for (int j = 0; j < colCount; j++)
                                {
                                    dataArray[i, j] = dt.Rows[i - 1][j];
                                }
                            }

                            Worksheet ws;

                            // The Worksheets indexer throws for a missing sheet, and that is used
                            // to create it: added, set very hidden and named "<report>_RNG".
                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Worksheets[reportName + "_RNG"];
                            }
                            catch
                            {
                                ws = (Worksheet)MsExcelDocument.Worksheets.Add();
                                ws.Visible = XlSheetVisibility.xlSheetVeryHidden;
                                ws.Name = reportName + "_RNG";
                            }
                            if (ws != null)
                            {
                                // Empties the previous contents before the new data is written.
                                ws.UsedRange.Value2 = string.Empty;
                            }
                            else
                            {
                                Result.Message = "Impossible to get a worksheet for report";
                                throw new WelralinException(Result.Message);
                            }
                            // DateTime columns get the current culture's short date pattern so
                            // dates are not shown as serial numbers.
                            for (int i = 0; i < colCount; i++)
                            {
                                if (dt.Columns[i].DataType == typeof(DateTime))
                                {
                                    ws.Range[ws.Cells[1, i + 1], ws.Cells[rowCount, i + 1]].EntireColumn.NumberFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + ";@";
                                }
                            }
                            // Target block for headers and data, starting at startRowIndex.
                            // Example: 3 rows, 2 columns and a start of 1 give A1:B4.
                            Microsoft.Office.Interop.Excel.Range rng = ws.Range[ws.Cells[startRowIndex, 1], ws.Cells[rowCount + startRowIndex - 1, colCount]];
                            // Covers the data rows only, without headers. In the example this is
                            // A2:B4.
                            string headersAndData =
                                "=" + ws.Range[ws.Cells[startRowIndex + 1, 1], ws.Cells[rowCount + startRowIndex - 1, colCount]].AddressExternal();
                            // The first column of the data rows, A2:A4 in the example.
                            string idColumnAllRows =
                                "=" + ws.Range[ws.Cells[startRowIndex + 1, 1], ws.Cells[rowCount + startRowIndex - 1, 1]].AddressExternal();
                            // The whole array is written in one assignment, avoiding a call per
                            // cell.
                            rng.Value2 = dataArray;
                            // Defines the workbook names _HDRS (headers and data), _RNG (data) and
                            // _ID (first data column), all as visible names.
                            MsExcelDocument.Names.Add(reportName + "_HDRS", "=" + rng.AddressExternal(), true);
                            MsExcelDocument.Names.Add(reportName + "_RNG", headersAndData, true);
                            MsExcelDocument.Names.Add(reportName + "_ID", idColumnAllRows, true);
                            Result.Success = true;
                            result = rng.AddressExternal();
                            // Releases the COM reference to the report sheet once the names are
                            // set.
                            Marshal.ReleaseComObject(ws);
                        }
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                // An empty string means a failure was already thrown; on success this is the
                // address of the written block.
                return result;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Toggles every sheet whose name ends in "_RNG" between visible and very hidden. Very
        /// hidden sheets cannot be unhidden from Excel's own menus.
        /// </summary>
        public void ShowSheetsWithReports(bool visible)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        foreach (Worksheet worksheet in MsExcelDocument.Sheets.Cast<Worksheet>().Where(worksheet => worksheet.Name.EndsWith("_RNG")))
                        {
                            // Hiding uses the very hidden state, matching how the report loaders
                            // create these sheets.
                            worksheet.Visible = visible ? XlSheetVisibility.xlSheetVisible : XlSheetVisibility.xlSheetVeryHidden;
                        }
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Runs the given SQL and writes the result into a very hidden "&lt;name&gt;_RNG" sheet,
        /// with the same layout and workbook names as LoadReportData.
        /// </summary>
        public string LoadReportDataSql(string sqlQuery, string sheetAndRangeName, int startRowIndex = 1, bool setTextColumns = false)
        {
            try
            {
                Result.Clear();
                string result = string.Empty;
                using (new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentWorkbook is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }
                    try
                    {
                        using (new WelralinSwitchGlobalCursor(false))
                        {
                            DB.DB db = new DB.DB();
                            if (!db.LogOn())
                            {
                                Result.Message = "Unable connect to database. LogOn failed";
                                throw new WelralinException(Result.Message);
                            }
                            WelralinDataAccess ada = new WelralinDataAccess(JaltaRix.Globals.AGlobal._gConnection, 0);
                            DataTable dt = ada.RunSQLQuery(sqlQuery);
                            if (!ada.DataAccess._result.Success)
                            {
                                Result.Message =
                                    $"Please, check the sqlQuery. Reason of error is: {ada.DataAccess._result.LastErrorMessage}";
                                throw new WelralinException(Result.Message);
                            }
                            // Unlike LoadReportData, an empty result is not an error: it returns
                            // an empty string with the message "No data found", and the sheet and
                            // names are left untouched.
                            if (dt.Rows.Count == 0)
                            {
                                Result.Message = "No data found";
                                return result;
                            }
                            int rowCount = dt.Rows.Count + 1;
                            int colCount = dt.Columns.Count;
                            object[,] dataArray = new object[rowCount, colCount];
                            for (int i = 0; i < colCount; i++)
                            {
                                dataArray[0, i] = dt.Columns[i].ColumnName;
                            }

                            for (int i = 1; i < rowCount; i++)
                            {
                                for (int j = 0; j < colCount; j++)
                                {
                                    dataArray[i, j] = dt.Rows[i - 1][j];
                                }
                            }

                            Worksheet ws;

                            try
                            {
                                ws = (Worksheet)MsExcelDocument.Worksheets[sheetAndRangeName + "_RNG"];
                            }
                            catch
                            {
                                ws = (Worksheet)MsExcelDocument.Worksheets.Add();
                                ws.Visible = XlSheetVisibility.xlSheetVeryHidden;
                                ws.Name = sheetAndRangeName + "_RNG";
                            }
                            if (ws != null)
                            {
                                ws.UsedRange.Value2 = string.Empty;
                            }
                            else
                            {
                                Result.Message = "Impossible to get a worksheet for report";
                                throw new WelralinException(Result.Message);
                            }
                            // Optionally formats string columns as text before writing, so values
                            // such as "00123" keep their leading zeros.
                            if (setTextColumns)
                            {
                                for (int i = 0; i < colCount; i++)
                                {
                                    if (dt.Columns[i].DataType == Type.GetType("System.String"))
                                    {
                                        // "@" is Excel's text format. It must be set before the
                                        // values are written, or the values are already converted.
                                        ws.Range[ws.Cells[1, i + 1], ws.Cells[rowCount, i + 1]].EntireColumn.NumberFormat = "@";
                                    }
                                }
                            }
                            for (int i = 0; i < colCount; i++)
                            {
                                if (dt.Columns[i].DataType == typeof(DateTime))
                                {
                                    ws.Range[ws.Cells[1, i + 1], ws.Cells[rowCount, i + 1]].EntireColumn.NumberFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + ";@";
                                }
                            }
                            // Same layout as LoadReportData: headers at startRowIndex and data
                            // below, with _HDRS, _RNG and _ID defined over them.
                            Microsoft.Office.Interop.Excel.Range rng = ws.Range[ws.Cells[startRowIndex, 1], ws.Cells[rowCount + startRowIndex - 1, colCount]];
                            string headersAndData =
                                "=" + ws.Range[ws.Cells[startRowIndex + 1, 1], ws.Cells[rowCount + startRowIndex - 1, colCount]].AddressExternal();
                            string idColumnAllRows =
                                "=" + ws.Range[ws.Cells[startRowIndex + 1, 1], ws.Cells[rowCount + startRowIndex - 1, 1]].AddressExternal();
                            rng.Value2 = dataArray;
                            // The _HDRS, _RNG and _ID names use sheetAndRangeName as their prefix.
                            MsExcelDocument.Names.Add(sheetAndRangeName + "_HDRS", "=" + rng.AddressExternal(), true);
                            MsExcelDocument.Names.Add(sheetAndRangeName + "_RNG", headersAndData, true);
                            MsExcelDocument.Names.Add(sheetAndRangeName + "_ID", idColumnAllRows, true);
                            Result.Success = true;
                            result = rng.AddressExternal();
                        }
                    }
                    catch (Exception e)
                    {
                        Result.Message = e.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }
        #endregion

        #endregion

        #region Private Functions

        /// <summary>
        /// Sets the Locked flag on a range and reports the outcome in Result. Unlike the public
        /// methods, errors are recorded and false is returned instead of throwing.
        /// </summary>
        private bool LockUnlockRegion(Microsoft.Office.Interop.Excel.Range region, bool lockRegion)
        {
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        // Locked only takes effect once the sheet is protected, for example
                        // through ProtectSheet.
                        region.Locked = lockRegion;
                        Result.Message = lockRegion ? "Region was locked" : "Region was unlocked";
                        Result.Success = true;
                    }
                    catch (Exception e)
                    {
                        Result.Message = string.Format("Impossible to " + (lockRegion ? string.Empty : "un") +"lock region.\nReason: {0}", e.Message);
                    }
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                // Failures outside the inner try are only logged, and the method returns false.
                return false;
            }
        }
        #endregion
    }    
}
