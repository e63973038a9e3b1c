/*
 * Binds one Excel interop range for COM callers and acts on it. Initialize or Create must run
 * first to set _range through a workbook name. After that, GetAddress, IsEmpty, Clear and Delete
 * work on that range, and they throw the rangeNull resource message when nothing is bound. Create
 * also defines or re-points the name, and Delete clears the cells, removes the name and unbinds
 * the range. Each method after the constructor resets the shared Result, records Success or
 * Message there, and logs and rethrows failures as a WelralinException.
 */
using JaltaRix.ApplicationAPI;
using JaltaRix;
using System;
using Microsoft.Office.Interop.Excel;
using Welralin.Fnd.Base;
using System.Linq;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace ZenviVio.ExcelTools
{
    /// <summary>
    /// Welralin's coded Excel's range object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9FAA5986-B7A3-4e8c-84E5-48966A114BD4")]
    [ComSourceInterfaces(typeof(IRange))]
    public sealed class Range : PowerToolsBaseExcel, IRange, IComInterface
    {
        /// <summary>
        /// The range bound by Initialize or Create. It is null until then and again after Delete,
        /// and each range-level method checks it first.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Range _range { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Range"/> class.
        /// </summary>
        /// <exception cref="Welralin.Fnd.Base.WelralinException">PowerTools can be used in Excel only.</exception>
        public Range()
        {
            // Both branches create the application API and reject anything that is not an
            // ExcelApi. MsExcelDocument is assigned only when an API already existed before this
            // call.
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
        /// Gets a range in the workbook by defined name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public bool Initialize(string name)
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


                    // Walks the Names collection directly, comparing case-insensitively, and stops
                    // at the first match. With no match, Success stays false and _range keeps
                    // whatever it held before.
                    foreach (Microsoft.Office.Interop.Excel.Name namedRng in MsExcelDocument.Names)
                    {
                        if (name.ToLower() == namedRng.Name.ToLower())
                        {
                            try
                            {
                                // Every '=' and '"' is stripped from RefersTo before it is
                                // resolved, so '=Sheet1!$A$1:$B$2' becomes 'Sheet1!$A$1:$B$2'. A
                                // constant name fails here, and its error is rethrown.
                                _range = MsExcelDocument.Application.Range[((object)namedRng.RefersTo).ToString().Replace("=", string.Empty).Replace("\"", string.Empty), Type.Missing];
                                // Delete later reads _range.Name back and casts it to an interop
                                // Name, so the name is assigned through the range here.
                                _range.Name = name;
                                Result.Success = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                Result.Message = ex.Message;
                                throw new WelralinException(Result.Message);
                            }
                        }
                    }
                    return Result.Success;
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Creates a named range in the workbook, or points an existing name to the range.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public bool Create(string name, object range)
        {
            try
            {
                Result.Clear();
                using (var sc = new WelralinSwitchCulture())
                {

                    // The range argument may be an interop Range, used as is, or an address string
                    // resolved through Application.Range. Any other type, or a string Excel cannot
                    // resolve, is rejected before any name changes.
                    if (range == null)
                    {
                        Result.Message = "Range cannot be null";
                        throw new WelralinException(Result.Message);
                    }
                    if (MsExcelDocument == null)
                    {
                        Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                        throw new WelralinException(Result.Message);
                    }

                    Microsoft.Office.Interop.Excel.Range selectedRange;
                    if (range is Microsoft.Office.Interop.Excel.Range)
                        selectedRange = (Microsoft.Office.Interop.Excel.Range)range;
                    else if (range is string)
                    {
                        try
                        {
                            selectedRange = MsExcelDocument.Application.Range[range];
                        }
                        catch
                        {
                            Result.Message = "Range address is not correct";
                            throw new WelralinException(Result.Message);
                        }
                    }
                    else
                    {
                        Result.Message = Properties.Resources.msgReferenceIsNotCorrect;
                        throw new WelralinException(Result.Message);
                    }
                    Microsoft.Office.Interop.Excel.Name namedRange = MsExcelDocument.DefinedNames().SingleOrDefault(n => n.Name.ToLower() == name.ToLower());
                    if (namedRange != null)
                    {
                        // get_Address defaults to absolute rows and columns and a non-external
                        // address, so RefersTo becomes an absolute A1 address such as '=$A$1:$B$2'
                        // without a sheet prefix. An existing name is re-pointed; a missing one is
                        // added below.
                        namedRange.RefersTo = "=" + selectedRange.get_Address(ReferenceStyle: XlReferenceStyle.xlA1);
                        Result.Success = true;
                    }
                    else
                        try
                        {
                            MsExcelDocument.Names.Add(name, RefersTo: "=" + selectedRange.get_Address(ReferenceStyle: XlReferenceStyle.xlA1));
                            Result.Success = true;
                        }
                        catch (Exception ex)
                        {

                            Result.Message = string.Format("Creating NamedRange failed. Reason:\n{0}", ex.Message);
                            throw new WelralinException(Result.Message);
                        }

                    // _range is bound only after the name has been set, so a failed create keeps
                    // the previous binding.
                    _range = selectedRange;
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
        /// Checks whether a range is exist in the workbook by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public bool Exist(string name)
        {
            try
            {
                Result.Clear();
                using (var sc = new WelralinSwitchCulture())
                {
                    // Unlike the other methods, this one has no document check. Result.Success
                    // doubles as the return value and is true when any defined name matches
                    // case-insensitively.
                    Result.Success = MsExcelDocument.DefinedNames().Any(n => n.Name.ToLower() == name.ToLower());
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
        /// Returns a range absolute address including worksheet name.
        /// </summary>
        /// <returns></returns>
        public string GetAddress()
        {

            try
            {
                Result.Clear();
                string returnValue = string.Empty;
                // A range-level call with nothing bound is refused with the rangeNull resource
                // text.
                if (_range == null)
                {
                    Result.Message = Properties.Resources.rangeNull;
                    throw new WelralinException(Result.Message);
                }
                using (var sc = new WelralinSwitchCulture())
                {
                    try
                    {

                        returnValue = _range.AddressExternal();
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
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
        /// Returns true if specified range is empty, otherwise false.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            try
            {
                Result.Clear();
                if (_range == null)
                {
                    Result.Message = Properties.Resources.rangeNull;
                    throw new WelralinException(Result.Message);
                }
                using (var sc = new WelralinSwitchCulture())
                {
                    try
                    {

                        // Calls the IsEmpty extension on the interop range, not this method. Its
                        // answer is both stored in Result.Success and returned.
                        Result.Success = _range.IsEmpty();
                        return Result.Success;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }
        /// <summary>
        /// Clears contents of a specified range.
        /// </summary>
        /// <returns></returns>
        public bool Clear()
        {
            try
            {
                Result.Clear();
                if (_range == null)
                {
                    Result.Message = Properties.Resources.rangeNull;
                    throw new WelralinException(Result.Message);
                }
                using (var sc = new WelralinSwitchCulture())
                {
                    try
                    {
                        // Setting Value2 to null empties every cell in the bound range; the
                        // binding and its name stay in place.
                        _range.Value2 = null;
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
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
        /// Deletes a range in the workbook by defined name.
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            try
            {

                Result.Clear();
                if (_range == null)
                {
                    Result.Message = Properties.Resources.rangeNull;
                    throw new WelralinException(Result.Message);
                }
                using (var sc = new WelralinSwitchCulture())
                {
                    try
                    {

                        if (MsExcelDocument == null)
                        {
                            Result.Message = "CurrentDocument is null. Please, set it to ActiveWorkbook";
                            throw new WelralinException(Result.Message);
                        }

                        // The name is read before anything changes. The cast throws when the range
                        // carries no name, and that is reported as a failure.
                        Microsoft.Office.Interop.Excel.Name name = (Microsoft.Office.Interop.Excel.Name)_range.Name;
                        // this.Clear() empties the cells but also resets Result, so Success is set
                        // again below once the name is handled.
                        this.Clear();
                        // This lookup compares names with exact case. When nothing matches, the
                        // cells are still cleared and the range is still unbound.
                        Microsoft.Office.Interop.Excel.Name namedRange = MsExcelDocument.DefinedNames().SingleOrDefault(n => n.Name == name.Name);
                        if (namedRange != null)
                        {

                            namedRange.Delete();

                        }

                        // Once unbound, range-level calls throw the rangeNull message until
                        // Initialize or Create runs again.
                        _range = null;
                        Result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        Result.Message = ex.Message;
                        throw new WelralinException(Result.Message);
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
