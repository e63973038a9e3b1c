/*
 * Adds in-cell list validation to Excel ranges and checks cell values for length, presence and
 * data type, reporting each check through ref flags and appended status text. A cell may be passed
 * as a Range or as an address string, which is resolved through MsExcelDocument, so that workbook
 * must be set for string input. Each method, after a null check on its target, clears the shared
 * Result, works inside a WelralinSwitchCulture block and rethrows failures from its body as
 * WelralinException after logging. CellDataType is the exception: it turns a failed type check
 * into valid = false. SetFieldAndRecordStatus folds one field's outcome into a record-level flag
 * and message and writes the message to the cell.
 */
using System;
using Welralin.Fnd.Base;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using ExcelInterop = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

namespace ZenviVio.ExcelTools
{
    /// <summary>
    /// Validate current sheet
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("915F92D1-8BED-47d0-9C69-3AE8090C65D8")]
    [ComSourceInterfaces(typeof(IValidate))]
    public sealed class Validate : PowerToolsBaseExcel, IValidate
    {
        /// <summary>
        ///     The Current work sheet
        /// </summary>
        private ExcelInterop.Workbook currentDocument;

        /// <summary>
        /// Gets or sets the Current work sheet.
        /// </summary>
        /// <value>
        /// The current document.
        /// </value>
        public ExcelInterop.Workbook CurrentDocument
        {
            get { return currentDocument; }
            set { currentDocument = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Validate"/> class.
        /// </summary>
        /// <exception cref="WelralinException">PowerTools can be used in Excel only.</exception>
        public Validate()
        {
            // When no application API exists yet, one is created from MsExcelApplication. If it is
            // an ExcelApi, construction ends here without assigning MsExcelDocument. AddCombo can
            // later fill that workbook from a Range argument.
            if (Globals.Instance.ApplicationApi == null)
            {
                if (Globals.Instance.CreateApplicationApi(MsExcelApplication) is ExcelApi)
                    return;

                // Construction fails for any created API that is not an ExcelApi, so no instance
                // exists in that case.
                throw new WelralinException("PowerTools can be used in Excel only.");
            }
            else
            {
                // An API already exists, but CreateApplicationApi is still called and its result
                // type-checked. Only after that check passes is the current workbook read from
                // Globals.Instance.ApplicationApi.
                if (!(Globals.Instance.CreateApplicationApi(MsExcelApplication) is ExcelApi))
                    throw new WelralinException("PowerTools can be used in Excel only.");

                MsExcelDocument = (ExcelInterop.Workbook)Globals.Instance.ApplicationApi.CurrentDocument();
            }
        }

        /// <summary>
        /// Add combo box to selected cell.
        /// Data is imported from range in excel file. 
        /// Using the following formula at the moment. =\"dataRangeName\"
        /// This can use any region in the file to import data.
        /// </summary>
        /// <param name="rangeToValidate">The range to validate.</param>
        /// <param name="dataRangeName">Name of the data range.</param>
        /// <param name="inputTitle">The input title.</param>
        /// <param name="inputMessage">The input message.</param>
        /// <param name="errorTitle">The error title.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>
        /// Formula used for the validation.
        /// </returns>
        /// <exception cref="ZenviVio.WelralinException">
        /// </exception>
        public string AddCombo(object rangeToValidate, string dataRangeName, string inputTitle, string inputMessage, string errorTitle, string errorMessage)
        {
            // A null target is rejected before Result.Clear runs and outside the logging try. The
            // message set here therefore stays in Result, and nothing is written to WelralinDebug.
            if (rangeToValidate == null)
            {
                Result.Message = "Parameter RangeToValidate is Nothing";
                throw new WelralinException(Result.Message);
            }

            try
            {
                // Every failure below is wrapped twice, once by the inner catch and once by the
                // outer one, so callers always receive a WelralinException carrying the original
                // message.
                Result.Clear();
                // WelralinSwitchCulture is disposed on every exit from this block, including a
                // throw, so the culture switch never outlives the call.
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        ExcelInterop.Range excelRangeToValidate;

                        // The target may be a Range used as is, or a string address such as "B2"
                        // or "A1:A10" resolved through the workbook's Application. Any other
                        // argument type is rejected with the resource message.
                        if (rangeToValidate is ExcelInterop.Range)
                        {
                            excelRangeToValidate = (ExcelInterop.Range)rangeToValidate;
                        }
                        else if (rangeToValidate is string)
                        {
                            try
                            {
                                // Resolving a string needs MsExcelDocument to be set. A malformed
                                // address and an unset workbook both end in the same "Cell address
                                // is not correct" message.
                                excelRangeToValidate = (ExcelInterop.Range)MsExcelDocument.Application.Range[rangeToValidate, Type.Missing];
                            }
                            catch
                            {
                                Result.Message = "Cell address is not correct";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Properties.Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }

                        // With no workbook set, the workbook is taken from the Parent of the
                        // range's worksheet. Later string addresses on this instance can then be
                        // resolved.
                        if (MsExcelDocument == null)
                        {
                            MsExcelDocument = (ExcelInterop.Workbook)excelRangeToValidate.Worksheet.Parent;
                        }

                        // The list source is looked up by the same name the rule formula uses. For
                        // dataRangeName "Colors" the formula is "=Colors", and the same text is
                        // returned to the caller.
                        var range = (ExcelInterop.Range)MsExcelDocument.Application.Range[(object)dataRangeName];
                        var formula = "=" + dataRangeName;
                        if (range != null)
                        {
                            // xlDvType starts as the list type, so the fallback add below still
                            // has a type if reading the current one throws.
                            ExcelInterop.XlDVType xlDvType = ExcelInterop.XlDVType.xlValidateList;
                            try
                            {
                                // The current rule's type is saved first, then that rule is
                                // deleted and replaced by a stop-style list rule pointing at
                                // formula.
                                xlDvType = (ExcelInterop.XlDVType)excelRangeToValidate.Validation.Type;
                                
                                excelRangeToValidate.Validation.Delete();
                                excelRangeToValidate.Validation.Add(ExcelInterop.XlDVType.xlValidateList, ExcelInterop.XlDVAlertStyle.xlValidAlertStop, ExcelInterop.XlFormatConditionOperator.xlBetween, formula);
                            }
                            catch
                            {
                                // Reached when reading, deleting or adding failed. A rule is then
                                // added with the saved type, or with the list type if the read
                                // itself failed. A failure here is not handled locally and goes to
                                // the inner catch.
                                excelRangeToValidate.Validation.Add(xlDvType, ExcelInterop.XlDVAlertStyle.xlValidAlertStop, ExcelInterop.XlFormatConditionOperator.xlBetween, formula);
                            }
                            // These settings are applied to the rule added on either path above.
                            excelRangeToValidate.Validation.IgnoreBlank = true;
                            excelRangeToValidate.Validation.InCellDropdown = true;
                            // Null and empty titles and messages are both stored as empty strings,
                            // so callers may pass either.
                            excelRangeToValidate.Validation.InputTitle = string.IsNullOrEmpty(inputTitle) ? string.Empty : inputTitle;
                            excelRangeToValidate.Validation.InputMessage = string.IsNullOrEmpty(inputMessage) ? string.Empty : inputMessage;
                            excelRangeToValidate.Validation.ErrorTitle = string.IsNullOrEmpty(errorTitle) ? string.Empty : errorTitle;
                            excelRangeToValidate.Validation.ErrorMessage = string.IsNullOrEmpty(errorMessage) ? string.Empty : errorMessage;
                            excelRangeToValidate.Validation.ShowError = true;
                            excelRangeToValidate.Validation.ShowInput = true;
                            // Success is set only after every validation property has been
                            // written. A throw from any property assignment above leaves it unset.
                            Result.Success = true;
                        }
                        else
                        {
                            // This message is used only when the name lookup returns null. A
                            // lookup that throws instead reaches the inner catch with Excel's own
                            // message.
                            Result.Message = "dataRangeName is incorrect. Impossible to find range with that name.";
                            throw new WelralinException(Result.Message);
                        }

                        return formula;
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
                // Logging happens only at this outer level, once per failure, just before the
                // final rethrow.
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Validate cell string length.
        /// </summary>
        /// <param name="cell">Cell to validate.</param>
        /// <param name="maxLength">Maximum allowd length.</param>
        /// <param name="statusText">String to be added cell is invalid.</param>
        /// <param name="valid">Is the value valid.</param>
        /// <exception cref="ZenviVio.WelralinException">
        /// </exception>
        public void CellStringLength(object cell, int maxLength, ref string statusText, ref bool valid)
        {
            if (cell == null)
            {
                Result.Message = "Parameter Cell is Nothing";
                throw new WelralinException(Result.Message);
            }

            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        ExcelInterop.Range excelCell;

                        if (cell is ExcelInterop.Range)
                        {
                            excelCell = (ExcelInterop.Range)cell;
                        }
                        else if (cell is string)
                        {
                            try
                            {
                                excelCell = (ExcelInterop.Range)MsExcelDocument.Application.Range[cell, Type.Missing];
                            }
                            catch
                            {
                                Result.Message = "Cell address is not correct";
                                throw new WelralinException(Result.Message);
                            }
                        }
                        else
                        {
                            Result.Message = Properties.Resources.msgReferenceIsNotCorrect;
                            throw new WelralinException(Result.Message);
                        }


                        // An empty cell always passes, because only entered content can exceed the
                        // limit.
                        if (!excelCell.IsEmpty())
                        {
                            // Length is taken from Value2's string form. For maxLength 5, the text
                            // "ABCDEF" (6 characters) fails and appends "Field cannot be longer
                            // than 5 characters" to statusText with no leading separator. Text of
                            // exactly 5 characters passes.
                            if (excelCell.Value2.ToString().Length > maxLength)
                            {
                                statusText += "Field cannot be longer than " + maxLength.ToString() + " characters";
                                valid = false;
                            }
                            else
                            {
                                valid = true;
                            }
                        }
                        else
                        {
                            valid = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure in this block, including a bad address, is reported with
                        // the "Getting cell string length failed" prefix. valid keeps the value
                        // the caller passed in.
                        Result.Success = false;
                        Result.Message =
                            string.Format("Getting cell string length failed:\nReason: {0}", ex.Message);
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
        /// Validates the list object row to find defined column name. When name is found.
        /// It returns column index and adds column name to status string.
        /// If column name is not found returns index -1.
        /// </summary>
        /// <param name="listRow">The list row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="statusText">The status text.</param>
        /// <returns>
        /// Integer value presents the column index if name is found.
        /// If name is not found returned value is -1.
        /// </returns>
        /// <exception cref="ZenviVio.WelralinException">
        /// </exception>
        public int CellInitiate(ExcelInterop.ListRow listRow, string columnName, ref string statusText)
        {
            if (listRow == null)
            {
                Result.Message = "Parameter ListRow is Nothing";
                throw new WelralinException(Result.Message);
            }

            try
            {
                Result.Clear();
                // index starts at -1, so a name that matches no header returns -1 instead of
                // throwing.
                var index = -1;
                using (new WelralinSwitchCulture())
                {
                    try
                    {
                        // The row's Parent is cast to its ListObject, and that table's columns are
                        // scanned in order. The first header whose name is exactly equal (ordinal,
                        // case-sensitive comparison) wins.
                        foreach (ExcelInterop.ListColumn hdr in ((ExcelInterop.ListObject)listRow.Parent).ListColumns)
                        {
                            if (!(hdr.Name == columnName)) continue;

                            // ListColumn.Index is the position within the table, counted from 1.
                            // For headers Id and Name with columnName "Name", the result is 2 and
                            // "Name\n" is appended to statusText.
                            index = hdr.Index;
                            statusText += hdr.Name + "\n";
                            Result.Success = true;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }
                // When no header matches, Result.Success is not set and statusText is left
                // unchanged.
                return index;
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + e.Message);
                throw new WelralinException(e.Message);
            }
        }

        /// <summary>
        /// Validates the cell mandatoryness.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="statusText">The status text.</param>
        /// <param name="valid">if set to <c>true</c> [valid].</param>
        /// <exception cref="ZenviVio.WelralinException">
        /// </exception>
        public void CellMandatory(object cell, ref string statusText, ref bool valid)
        {
            if (cell == null)
            {
                Result.Message = "Parameter Cell is Nothing";
                throw new WelralinException(Result.Message);
            }

            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    // Address resolution happens outside the inner try here, so its errors go
                    // straight to the outer catch.
                    ExcelInterop.Range excelCell;

                    if (cell is ExcelInterop.Range)
                    {
                        excelCell = (ExcelInterop.Range)cell;
                    }
                    else if (cell is string)
                    {
                        try
                        {
                            excelCell = (ExcelInterop.Range)MsExcelDocument.Application.Range[cell, Type.Missing];
                        }
                        catch
                        {
                            Result.Message = "Cell address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Properties.Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }

                    try
                    {
                        // An empty cell appends "Field is Mandatory" to statusText with no
                        // separator and leaves Result.Success unset. Success therefore marks a
                        // passing cell, not just a completed check.
                        if (excelCell.IsEmpty())
                        {
                            statusText += "Field is Mandatory";
                            valid = false;
                        }
                        else
                        {
                            valid = true;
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
        /// Validates the type of the cell data.
        /// Validation itself is made using parsers and string.Contains metodes.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="statusText">The status text.</param>
        /// <param name="valid">if set to <c>true</c> [valid].</param>
        /// <exception cref="ZenviVio.WelralinException">
        /// </exception>
        public void CellDataType(object cell, DataType dataType, ref string statusText, ref bool valid)
        {
            if (cell == null)
            {
                Result.Message = "Parameter Cell is Nothing";
                throw new WelralinException(Result.Message);
            }

            try
            {
                using (new WelralinSwitchCulture())
                {

                    // Result is cleared inside the culture block here, unlike the other checks,
                    // which clear it before entering it.
                    Result.Clear();
                    ExcelInterop.Range excelCell;

                    if (cell is ExcelInterop.Range)
                    {
                        excelCell = (ExcelInterop.Range)cell;
                    }
                    else if (cell is string)
                    {
                        try
                        {
                            excelCell = (ExcelInterop.Range)MsExcelDocument.Application.Range[cell, Type.Missing];
                        }
                        catch
                        {
                            Result.Message = "Cell address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Properties.Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }

                    // tInfo is set before each check so the catch can name the expected type. For
                    // a dataType not handled by the switch, it stays empty and the cell counts as
                    // valid.
                    string tInfo = string.Empty;
                    try
                    {
                        if (excelCell == null)
                        {
                            Result.Message = "Cell cannot be null";
                            throw new WelralinException(Result.Message);
                        }
                        switch (dataType)
                        {
                            // An empty cell fails Integer and Number, because get_Value() is null
                            // and ToString throws.
                            case DataType.Integer:
                                tInfo = " Number is expected ";
                                long.Parse(excelCell.get_Value().ToString());
                                break;
                            // Number is checked with double.Parse, so decimals such as 1.5 pass.
                            case DataType.Number:
                                tInfo = " Number is expected ";
                                double.Parse(excelCell.get_Value().ToString());
                                break;
                            case DataType.Date:
                                tInfo = " Date is expected ";
                                // A date is judged by the cell's number format, not its value: a
                                // format containing y, d or m passes. Otherwise a non-empty value
                                // fails. An empty value also fails in that case, because
                                // get_Value() is null and its ToString call throws.
                                if (!excelCell.NumberFormat.ToString().Contains("y")
                                    && !excelCell.NumberFormat.ToString().Contains("d")
                                    && !excelCell.NumberFormat.ToString().Contains("m")
                                    && !string.IsNullOrEmpty(excelCell.get_Value().ToString()))
                                {
                                    throw new WelralinException("Expected format was date format");
                                }

                                break;
                            case DataType.Boolean:
                                tInfo = " Boolean is expected ";
                                // bool.Parse accepts only "True" or "False" in any letter case, so
                                // a cell holding Excel's TRUE passes and text such as "yes" or "1"
                                // fails.
                                bool.Parse(excelCell.get_Value().ToString());
                                break;
                            case DataType.Time:
                            case DataType.TimeStamp:
                                tInfo = " Time is expected ";
                                // Time and TimeStamp share one format check: h, ":mm" or "ss" must
                                // appear. "hh:mm" passes, while a date-only format such as
                                // "dd.mm.yyyy" fails for a non-empty value.
                                if (!excelCell.NumberFormat.ToString().Contains("h")
                                    && !excelCell.NumberFormat.ToString().Contains(":mm")
                                    && !excelCell.NumberFormat.ToString().Contains("ss")
                                    && !string.IsNullOrEmpty(excelCell.get_Value().ToString()))
                                {
                                    throw new WelralinException("Expected format was time format");
                                }
                                break;
                        }
                        valid = true;
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        // Type failures are absorbed here rather than rethrown: valid becomes
                        // false, and statusText gains a line such as "\nField is of type Number is
                        // expected ". Only address errors, raised before this try, reach the outer
                        // catch.
                        Result.Message = ex.Message;
                        valid = false;
                        statusText += "\nField is of type" + tInfo;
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
        /// Sets the field and record status.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="validCell">if set to <c>true</c> [valid cell].</param>
        /// <param name="validRecord">if set to <c>true</c> [valid record].</param>
        /// <param name="fieldStatus">The field status.</param>
        /// <param name="recordStatus">The record status.</param>
        /// <exception cref="ZenviVio.WelralinException"></exception>
        public void SetFieldAndRecordStatus(object cell, ref bool validCell, ref bool validRecord, string fieldStatus, ref string recordStatus)
        {
            // The null check runs even for a cell already marked valid, so a null cell throws
            // before validCell is looked at.
            if (cell == null)
            {
                Result.Message = "Parameter Cell is Nothing";
                throw new WelralinException(Result.Message);
            }

            try
            {
                using (new WelralinSwitchCulture())
                {
                    Result.Clear();

                    try
                    {
                        // A valid cell changes nothing: validRecord, recordStatus and the cell are
                        // left as they were, and Result.Success stays unset.
                        if (validCell) return;

                        // validRecord is only ever lowered here. Across several calls it stays
                        // true only if every field passed.
                        validRecord = false;
                        // Messages are joined with a newline only between entries. recordStatus
                        // "A" and fieldStatus "B" give "A\nB", while an empty recordStatus gives
                        // just "B".
                        if (!string.IsNullOrEmpty(recordStatus))
                        {
                            recordStatus = recordStatus + "\n";
                        }
                        recordStatus += fieldStatus;
                        // The field message is passed with the cell to SetComment on a new Excel
                        // instance. validRecord and recordStatus are already updated if this call
                        // throws.
                        Excel excel = new Excel();
                        excel.SetComment(cell, fieldStatus);
                        Result.Success = true;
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
        /// Transform entered string in case sensitive environment to upper case.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <exception cref="ZenviVio.WelralinException">
        /// </exception>
        public void CellUpper(object cell)
        {
            if (cell == null)
            {
                Result.Message = "Parameter Cell is Nothing";
                throw new WelralinException(Result.Message);
            }
            try
            {
                Result.Clear();
                using (new WelralinSwitchCulture())
                {
                    ExcelInterop.Range excelCell;

                    if (cell is ExcelInterop.Range)
                    {
                        excelCell = (ExcelInterop.Range)cell;
                    }
                    else if (cell is string)
                    {
                        try
                        {
                            excelCell = (ExcelInterop.Range)MsExcelDocument.Application.Range[cell, Type.Missing];
                        }
                        catch
                        {
                            Result.Message = "Cell address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Properties.Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }

                    // Only the top-left cell of the range is changed. Its Value2 is converted to
                    // text, upper-cased with the culture in effect inside WelralinSwitchCulture,
                    // and written back. An empty cell has a null Value2, so ToString throws and
                    // the call ends in a WelralinException.
                    try
                    {
                        ((ExcelInterop.Range)excelCell.Cells[1, 1]).Value2 =
                        ((ExcelInterop.Range)excelCell.Cells[1, 1]).Value2.ToString().ToUpper();
                        Result.Success = true;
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
    }
}
