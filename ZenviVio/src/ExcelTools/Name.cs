/*
 * Wraps the workbook's defined names for COM callers. Each public method finds a name in
 * MsExcelDocument by a case-insensitive match, then reads, writes, clears or deletes it. The
 * constructor binds the shared application API, and each method checks the document before
 * touching Excel. Every method first resets the shared Result, makes its Excel calls inside a
 * WelralinSwitchCulture scope and records Success or Message on Result. Any failure is turned into
 * a WelralinException that carries the message.
 */
using JaltaRix.ApplicationAPI;
using JaltaRix;
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using Welralin.Fnd.Base;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenviVio.ExcelTools
{
    /// <summary>
    /// Welralin's coded Excel's name object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("5856927F-75BC-41e2-A75D-B52C835FFBD0")]
    [ComSourceInterfaces(typeof(IName))]
    public sealed class Name : PowerToolsBaseExcel, IName, IComInterface
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Name"/> class.
        /// </summary>
        /// <exception cref="Welralin.Fnd.Base.WelralinException">PowerTools can be used in Excel only.</exception>
        public Name()
        {
            // Both branches create the application API from MsExcelApplication and throw unless it
            // is an ExcelApi. Only the second branch, taken when an API already existed, assigns
            // MsExcelDocument from that API's current document; the first branch does not assign
            // it here.
            if (Globals.Instance.ApplicationApi == null)
            {
                var applinkAPI = Globals.Instance.CreateApplicationApi((Microsoft.Office.Interop.Excel.Application)MsExcelApplication);
                if (!(applinkAPI is ExcelApi))
                    throw new WelralinException("PowerTools can be used in Excel only.");
            }
            else
            {
                var applinkAPI = Globals.Instance.CreateApplicationApi((Microsoft.Office.Interop.Excel.Application)MsExcelApplication);
                if (!(applinkAPI is ExcelApi))
                    throw new WelralinException("PowerTools can be used in Excel only.");
                else
                    MsExcelDocument = (Microsoft.Office.Interop.Excel.Workbook)Globals.Instance.ApplicationApi.CurrentDocument();
            }
        }

        /// <summary>
        /// Sets the name in a workbook.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="valueOrAddress">The value or address.</param>
        /// <returns></returns>
        public bool Set(string name, string valueOrAddress)
        {
            try
            {
                Result.Clear();
                // A null or empty name is rejected before any Excel access. The outer catch logs
                // this throw and rethrows it with the same message.
                if (string.IsNullOrEmpty(name))
                {
                    Result.Message = "Name cannot be empty";
                    throw new WelralinException(Result.Message);
                }

                Microsoft.Office.Interop.Excel.Name newName;
                using (var sc = new WelralinSwitchCulture())
                {
                    try
                    {

                        if (MsExcelDocument == null)
                        {
                            Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                            throw new WelralinException(Result.Message);
                        }
                        // Both sides are lowered, so 'Total' matches 'TOTAL'. SingleOrDefault
                        // returns null when nothing matches and throws when more than one name
                        // matches; the catch below reports that as a failed set.
                        newName = MsExcelDocument.DefinedNames().SingleOrDefault(n => n.Name.ToLower() == name.ToLower());
                        if (newName != null)
                        {
                            // A value with two or more '$' is treated as an address and written as
                            // a formula reference; anything else becomes the name's Value.
                            // Example: 'Sheet1!$A$1' has two '$' and becomes RefersTo
                            // '=Sheet1!$A$1', while 'Price $5' has one '$' and is stored as the
                            // value unchanged.
                            if (!string.IsNullOrEmpty(valueOrAddress) && valueOrAddress.Contains("$") && valueOrAddress.Count(v => v == '$') > 1)
                                newName.RefersTo = "=" + valueOrAddress;
                            else
                                newName.Value = valueOrAddress;
                            Result.Success = true;
                        }
                        else
                        {
                            // A new name uses the same two-'$' test, but '=' is added only when
                            // the text contains no '=' anywhere. So '=Sheet1!$B$2' passes as is
                            // and 'Sheet1!$B$2' becomes '=Sheet1!$B$2'; other text reaches
                            // Names.Add unchanged.
                            if (!string.IsNullOrEmpty(valueOrAddress) && valueOrAddress.Contains("$") && valueOrAddress.Count(v => v == '$') > 1)
                                valueOrAddress = valueOrAddress.Contains("=") ? valueOrAddress : "=" + valueOrAddress;

                            newName = MsExcelDocument.Names.Add(name, RefersTo: valueOrAddress, Visible: true);

                            // Only names created here receive this fixed comment text; existing
                            // names keep their comment.
                            newName.Comment = "WelralinOAS";
                            Result.Success = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Prefixes any lookup or Excel error with 'Setting Name failed'. The outer
                        // catch then logs and rethrows this text, so callers see the prefixed
                        // message.
                        Result.Message = string.Format("Setting Name failed. Reason:\n{0}", ex.Message);
                        throw new WelralinException(Result.Message);
                    }
                }

                return Result.Success;
            }
            catch (Exception ex)
            {
                // Every failure leaves as a WelralinException carrying only the message; the
                // original exception type and stack are not passed on.
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the content as an object: a single-cell reference gives that cell's raw Value, a
        /// multi-cell reference gives its cell texts joined into one string, and a constant gives
        /// text. An unknown name returns an empty string and leaves Result.Success false.
        /// </summary>
        public object Get(string name)
        {
            try
            {

                string returnValue = string.Empty;
                Result.Clear();

                using (var sc = new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }
                    Microsoft.Office.Interop.Excel.Name namedRange;
                    // A failed lookup, including one with more than one case-insensitive match, is
                    // treated like a missing name rather than an error.
                    try
                    {
                        namedRange = MsExcelDocument.DefinedNames().SingleOrDefault(n => n.Name.ToLower() == name.ToLower());
                    }
                    catch
                    {
                        namedRange = null;
                    }

                    if (namedRange != null)
                    {

                        try
                        {

                            // A '$' in RefersTo marks an address. Otherwise the constant branches
                            // apply. A Value such as '="abc"' loses all quotes and its first
                            // character, giving 'abc'. A Value with three double quotes in a row
                            // has each run collapsed to one quote before the first character is
                            // dropped. Any other Value only loses its first character.
                            if (namedRange.RefersTo.ToString().Contains("$"))
                            {
                                Microsoft.Office.Interop.Excel.Range reference;
                                try
                                {
                                    // If the address cannot be resolved, the name's Value minus
                                    // its leading '=' is returned. This early return, like the
                                    // single-cell one below, leaves Result.Success false.
                                    reference = MsExcelDocument.Application.Range[namedRange.RefersTo];

                                }
                                catch
                                {
                                    return namedRange.Value.Remove(0, 1);
                                }

                                if (reference.Cells.Count == 1)
                                    return reference.Value;
                                // Flattens the range row by row: cells are joined by '\', rows by
                                // ';', and an empty cell is written as a space. Example: a 2x2
                                // range with A1='a', B1 empty, A2='c' and B2='d' gives 'a\ ;c\d'.
                                StringBuilder strContent = new StringBuilder();
                                foreach (Microsoft.Office.Interop.Excel.Range row in reference.Rows)
                                {
                                    foreach (Microsoft.Office.Interop.Excel.Range column in row.Cells)
                                        strContent.AppendFormat("{0}\\", column.IsEmpty() ? " " : column.Text.ToString());
                                    // Drops the '\' left after the row's last cell before the ';'
                                    // separator is appended.
                                    strContent.Remove(strContent.Length - 1, 1);
                                    strContent.Append(";");
                                }
                                // Drops the final ';'. Only ';' is stripped before the blank test.
                                // So a blank one-column range (two cells give ' ; ') yields an
                                // empty string, while a blank single row of two cells keeps its
                                // separator and is returned as '\'.
                                strContent.Remove(strContent.Length - 1, 1);
                                if (string.IsNullOrEmpty(strContent.ToString().Replace(";", string.Empty).Trim()))
                                    strContent.Remove(0, strContent.Length);

                                returnValue = strContent.ToString().TrimEnd().TrimStart();
                            }

                            else if (namedRange.Value.StartsWith("="))
                                if (namedRange.Value.Contains("\"\"\""))
                                    returnValue = namedRange.Value.Replace("\"\"\"", "\"").Remove(0, 1);
                                else
                                    returnValue = namedRange.Value.Replace("\"", string.Empty).Remove(0, 1);
                            else
                            {
                                returnValue = namedRange.Value.Remove(0, 1);
                            }
                            Result.Success = true;
                        }
                        catch (Exception ex)
                        {
                            // Prefixes the failure; the outer catch logs it and rethrows with this
                            // message.
                            Result.Message = string.Format("Getting Name value failed.Reason:\n{0}", ex.Message);
                            throw new WelralinException(Result.Message);
                        }
                    }
                }
                return returnValue;
            }
            catch (Exception ex)
            {

                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }

        }

        /// <summary>
        /// Writes a value into the one cell a name refers to. If the name is not a range, it
        /// becomes a quoted text constant: value 42 sets RefersTo to '="42"'. An unknown name is
        /// created instead.
        /// </summary>
        public bool UpdateCell(string name, object value)
        {
            try
            {
                bool isReference = false;
                Result.Clear();
                using (var sc = new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }
                    // This lookup is not guarded, so more than one case-insensitive match throws
                    // and surfaces as a WelralinException.
                    Microsoft.Office.Interop.Excel.Name namedRange = MsExcelDocument.DefinedNames().SingleOrDefault(n => n.Name.ToLower() == name.ToLower());
                    if (namedRange != null)
                    {
                        Microsoft.Office.Interop.Excel.Range reference = null;
                        try
                        {
                            // RefersToRange throws for names that are not cell references. The
                            // catch then rewrites the name as a constant, and isReference stays
                            // false so the cell branch is skipped.
                            reference = namedRange.RefersToRange;
                            isReference = true;
                        }
                        catch
                        {
                            namedRange.RefersTo = "=\"" + value.ToString() + "\"";
                            Result.Success = true;
                        }
                        if (isReference)
                        {
                            // Only a one-cell reference is written. A multi-cell or null range is
                            // refused with an error rather than filled.
                            if (reference != null && reference.Cells.Count == 1)
                            {
                                reference.Value2 = value;
                                Result.Success = true;
                            }
                            else
                            {
                                Result.Message = "Updating value failed. Reason: more than one cell.";
                                throw new WelralinException(Result.Message);
                            }
                        }
                    }
                    else
                    {
                        // A new name gets an '=' prefix only when the value contains '!$' and no
                        // '='. Other values, including a bare '$A$1', reach Names.Add unchanged. A
                        // null value fails at ToString and surfaces as a WelralinException.
                        if (!string.IsNullOrEmpty(value.ToString()) && value.ToString().Contains("!$"))
                            value = value.ToString().Contains("=") ? value.ToString() : "=" + value.ToString();
                        namedRange = MsExcelDocument.Names.Add(name, RefersTo: value.ToString(), Visible: true);
                        namedRange.Comment = "WelralinOAS";
                        Result.Success = true;
                    }
                    return Result.Success;
                }
            }
            catch (Exception ex)
            {

                // This method does not log; it copies the error text into Result.Message and
                // rethrows it.
                Result.Message = ex.Message;
                throw new WelralinException(Result.Message);
            }

        }

        /// <summary>
        /// Returns the address a name refers to. When the name is not a range, it falls back to
        /// RefersTo without its first character. When no defined name matches, it returns the
        /// address of a table whose DisplayName matches case-insensitively. It returns an empty
        /// string when neither exists.
        /// </summary>
        public string GetReference(string name)
        {
            try
            {
                Result.Clear();
                string returnValue = string.Empty;
                using (var sc = new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }
                    Microsoft.Office.Interop.Excel.Name namedRange = MsExcelDocument.DefinedNames().SingleOrDefault(n => n.Name.ToLower() == name.ToLower());
                    if (namedRange != null)
                    {
                        try
                        {
                            returnValue = namedRange.RefersToRange.AddressExternal();
                        }
                        catch
                        {
                            returnValue = namedRange.RefersTo.ToString().Remove(0, 1);
                        }
                        Result.Success = true;
                    }
                    else
                    {
                        Microsoft.Office.Interop.Excel.ListObject table = MsExcelDocument.Tables().SingleOrDefault(t => t.DisplayName.ToLower() == name.ToLower());
                        if (table != null)
                        {
                            // On a table hit, Result.Message records the table source, but
                            // Result.Success is not set and stays false.
                            Result.Message = "Returned address of a table name range";
                            returnValue = table.Range.AddressExternal();
                        }
                    }
                    return returnValue;

                }
            }
            catch (Exception ex)
            {

                Result.Message = ex.Message;
                throw new WelralinException(Result.Message);
            }
        }

        /// <summary>
        /// Empties what a name points to. The cells of a resolvable reference are set to null,
        /// while a name that cannot be resolved as a range is re-pointed to a single space. An
        /// unknown name returns false without error.
        /// </summary>
        public bool Clear(string name)
        {
            try
            {
                Result.Clear();

                using (var sc = new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }

                    Microsoft.Office.Interop.Excel.Name namedRange = MsExcelDocument.DefinedNames().SingleOrDefault(n => n.Name.ToLower() == name.ToLower());
                    if (namedRange != null)
                    {
                        try
                        {
                            Microsoft.Office.Interop.Excel.Range refrange = null;
                            // Resolution errors are swallowed here; refrange then stays null and
                            // the constant branch below runs.
                            try
                            {
                                refrange = MsExcelDocument.Application.Range[namedRange.RefersTo.ToString()];

                            }
                            catch
                            {
                            }
                            if (refrange != null)
                            {
                                refrange.Value2 = null;
                                Result.Success = true;
                            }
                            else
                            {
                                namedRange.RefersTo = " ";
                                Result.Success = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Result.Message = string.Format("Clearing Name failed. Reason\n:{0}", ex.Message);
                            throw new WelralinException(Result.Message);
                        }
                    }
                }
                return Result.Success;
            }
            catch (Exception ex)
            {

                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Removes the defined name itself and leaves the cells it referred to untouched. An
        /// unknown name returns false without error.
        /// </summary>
        public bool Delete(string name)
        {
            try
            {
                Result.Clear();
                using (var sc = new WelralinSwitchCulture())
                {
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }

                    Microsoft.Office.Interop.Excel.Name namedRange = MsExcelDocument.DefinedNames().SingleOrDefault(n => n.Name.ToLower() == name.ToLower());
                    if (namedRange != null)
                    {
                        try
                        {
                            namedRange.Delete();
                            Result.Success = true;
                        }
                        catch (Exception ex)
                        {
                            Result.Message = string.Format("Deleting Name failed. Reason\n:{0}", ex.Message);
                            throw new WelralinException(Result.Message);
                        }
                    }
                }
                return Result.Success;
            }
            catch (Exception ex)
            {

                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }
    }
}
