/*
 * Exposes database work to COM clients: logging on and off, running SQL text, running commands
 * (plain, new, modify or remove), and reading saved queries. Connection state lives in the static
 * WelralinGlobals instance, so every DB object sees the same session. Each object keeps its own
 * ResultHolder, which the query methods clear and then fill with a success flag and a message.
 * Each query path first calls PrepareQuery, which checks the licence captured in the constructor,
 * logs on if needed and caches the global data-access object in _aData. The work is then handed to
 * that object, and its last message is copied into Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using Welralin.Fnd.Logic;
using Welralin.Fnd.Office;
using static WelralinFndWPF.Controls.WelralinDialog;
using JaltaRix;
using ZenviVio.DB.DBCommand;
using ZenviVio.DB.DataSet;
using Welralin.Fnd.DataAccess;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows;

namespace ZenviVio.DB
{
    [System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("F7D2C26F-C3E7-469f-AA57-CE5A2CFD89EA")]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDB))]

    public sealed class DB : IDB, IComInterface
    {
        public DB()
        {
            // The licence is checked once here and the answer is reused by LogOn and PrepareQuery;
            // a failure inside the check surfaces as a WelralinException, so construction itself
            // can throw.
            _licenseValid = DBHelper.ValidateLicense();
        }

        // User-defined parameters.
        private readonly bool _licenseValid;
        private const string LogonFailed = "Logon failed.";
        /// <summary>
        /// Filled by PrepareQuery from AGlobals._gDbAccess the first time that global is non-null;
        /// later calls keep the reference they already hold.
        /// </summary>
        private WelralinDataAccess _aData;

        private const string PtVersion = "3.2";
        /// <summary>
        /// Static and shared by every DB instance, so a logon made through one object counts as
        /// connected for all of them.
        /// </summary>
        private static readonly WelralinGlobals AGlobals = WelralinGlobals.Instance(false);
        private readonly ResultHolder _result = new ResultHolder();

        public bool LogOn()
        {
            bool bResults = true;

            // Logon is attempted only when there is no connection or it is not connected; an
            // existing connection returns true and leaves Result untouched.
            if (AGlobals.Connection == null || !AGlobals.Connection.Connected)
            {
                Result.Clear();
                if (!_licenseValid)
                {
                    Result.Message = DBHelper.NoLicense;
                    return false;
                }

                var da = new JaltaRix.DataAccess();
                bResults = da.LogOn(true);
                Result.Success = bResults;
                // The message takes the data-access object's last error text even when logon
                // succeeds.
                Result.Message = da.GetLastError();
            }

            return bResults;
        }

        public string GetExtendedServerUrl()
        {
            if (AGlobals.Connection != null && AGlobals.Connection.Connected)
            return AGlobals.Connection.ExtServer;
            
            return string.Empty;
        }

        public bool LogOff()
        {
            bool bResults = false;
            // Returns false without logging off when there is no live connection; the Connected
            // flag on Globals.AGlobal.Connection is cleared only after the logoff reports success.
            if (AGlobals.Connection != null && AGlobals.Connection.Connected)
            {
                bResults = AGlobals._gDbAccess.LogOff();
                if (bResults)
                {
                    Globals.AGlobal.Connection.Connected = false;
                }
            }
            return bResults;
        }

        /// <summary>
        /// ds is replaced only on success; on any failure the method throws a WelralinException
        /// instead of returning false.
        /// </summary>
        public bool ExecuteSQL(string sqlQuery, ref DataSet.DataSet ds)
        {
            try
            {
                Result.Clear();
                if (PrepareQuery())
                {
                    // Every occurrence of @appowner, in any letter case, is replaced by the
                    // connection's application owner; with owner ABC, 'select * from @APPOWNER.t'
                    // runs as 'select * from ABC.t'.
                    var dt =
                        _aData.RunSQLQuery(sqlQuery.Replace("@appowner", AGlobals.Connection.AppOwner,
                            StringComparison.OrdinalIgnoreCase));
                    if (!_aData.DataAccess._result.Success)
                    {
                        Result.Message = _aData.DataAccess._result.LastErrorMessage;
                        Result.Success = false;
                    }
                    else
                    {
                        ds = new DataSet.DataSet(dt);
                        // An empty row set still counts as success; only the message records that
                        // no rows came back.
                        if (ds.RowCount == 0 )
                        {
                            Result.Message = "RunSqlQuery return an empty result.";
                        }
                        Result.Success = true;
                    }
                }
                else
                {
                    Result.Success = false;
                    Result.Message = "Failed to connect to the database";
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine("Exception thrown in ExecuteSQL: " + e.Message, WELRALINTraceStatus.Enabled);
                Result.Success = false;
                Result.Message = e.Message;
            }

            // Failures from both branches and from the catch all end here, so a false return never
            // reaches the caller and the error text travels in the exception.
            if (!Result.Success)
            {
                throw new WelralinException(Result.Message);
            }

            return Result.Success;
        }

        public bool ExecuteCommand(DBCommand.DBCommand command)
        {
            try
            {
                Result.Clear();
                if (PrepareQuery())
                {
                    try
                    {
                        // A false result from the command does not throw: the method returns false
                        // with the error text in Result.Message, while a missing connection or an
                        // exception is rethrown as a WelralinException carrying only the message.
                        Result.Success = _aData.RunPLSQLCommand(command.WelralinDBCommand);
                        Result.Message = Result.Success
                            ? _aData.DataAccess._result.LastMessage
                            : _aData.DataAccess._result.LastErrorMessage;
                    }
                    catch (Exception e)
                    {
                        throw new WelralinException(e.Message);
                    }
                }
                else
                {
                    throw new WelralinException("Failed to connect to the database");
                }
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
            return Result.Success;
        }

        public bool ExecuteNew(DBCommand.DBCommand command)
        {
            // The operation type is written onto the caller's command object before running, so
            // the command keeps that type after the call returns.
            command.WelralinDBCommand.OperationType = WELRALINOperationType.New;
            return ExecuteBaseCommand(command);
        }

        public bool ExecuteModify(DBCommand.DBCommand command)
        {

            command.WelralinDBCommand.OperationType = WELRALINOperationType.Modify;
            return ExecuteBaseCommand(command);
        }

        public bool ExecuteRemove(DBCommand.DBCommand command)
        {

            command.WelralinDBCommand.OperationType = WELRALINOperationType.Remove;
            return ExecuteBaseCommand(command);
        }

        private bool ExecuteBaseCommand(DBCommand.DBCommand command)
        {
            try
            {
                Result.Clear();
                if (PrepareQuery())
                {
                    try
                    {
                        // On failure the error text goes to command.Result, not this object's
                        // Result, joining the last error and the secondary message with a newline
                        // pair; Result.Message stays as cleared above.
                        Result.Success = _aData.RunPLSQLBaseCommand(command.WelralinDBCommand);
                        if (Result.Success)
                        {
                            Result.Message = _aData.DataAccess._result.LastMessage;
                        }
                        else
                        {
                            command.Result.Clear();
                            command.Result.Message = _aData.DataAccess._result.LastErrorMessage + "\n\r"
                                                     + _aData.DataAccess._result.LastMessage2;

                        }
                    }
                    catch (Exception e)
                    {
                        // Inner exceptions are wrapped in a plain Exception and then rewrapped as
                        // a WelralinException by the outer catch, so only the message text
                        // survives.
                        throw new Exception(e.Message);
                    }
                }
                else
                {
                    throw new Exception("Failed to connect to the database");
                }
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }
            return Result.Success;
        }

        public SavedQuery[] GetSavedQueriesByLu(string lu)
        {
            // A null list from GetSavedQueries becomes an empty array, and Entity is matched
            // against lu ignoring case through ToLower, so both lu and each Entity must be
            // non-null.
            return (GetSavedQueries() ?? new SavedQuery[0]).Where(w => w.Entity.ToLower() == lu.ToLower()).ToArray();
        }

        public SavedQuery[] GetSavedQueries()
        {
            // Stays null unless at least one query is read, so the method returns null, not an
            // empty array, when not connected or when the profile has no saved queries.
            List<SavedQuery> result = null;
            try
            {
                if (PrepareQuery())
                {
                    // Queries come from the saved-query manager for the current profile, and each
                    // is copied into a SavedQuery whose SQL is generated for the connection's
                    // application owner.
                    var allqueries = _aData.DataAccess.GetSavedQueryManager(AGlobals._gConnection.ProfileID).GetSavedQueries();

                    if (allqueries != null && allqueries.Count > 0)
                    {
                        foreach (var query in allqueries)
                        {
                            if (result == null)
                            {
                                result = new List<SavedQuery>();
                            }

                            var r = new SavedQuery()
                            {
                                Entity = query.Entity,
                                GeneratedOrderBySql = query.GeneratedOrderBySql,
                                GeneratedWhereSql = query.GeneratedWhereSql,
                                GeneratedSql = query.GenerateSqlStatement(AGlobals.Connection.AppOwner),
                                Global = query.Global,
                                Key = query.Key,
                                Mode = query.Mode,
                                Name = query.Name,
                                Note = query.Note,
                                Process = query.Process,
                                ProfileSection = query.ProfileSection,
                                TargetTableName = query.TargetTableName
                            };
                            result.Add(r);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new WelralinException(e.Message);
            }

            return result?.ToArray();
        }

        public bool IsLogInToDefaultDatabase()
        {
            if (AGlobals.Connection != null)
            {
                // The result depends on the ConfigDefault string of the environment whose name
                // matches the current one; it must equal "True" exactly, and no matching
                // environment yields false.
                var defaultEnv = AGlobals.Connection.Environments
                    .FirstOrDefault(env => env.Name == AGlobals.Connection.Environment);

                return defaultEnv?.ConfigDefault == "True";
            }

            return false;
        }


        public string GetHelpUrl()
        {
            // The help address is read from the local-machine registry and replaced by a fixed
            // address when the value is missing or empty.
            var url = WelralinRegistry.ReadLocalMachine("Configuration", "HelpURL", "", false);
            if (string.IsNullOrEmpty(url))
            {
                url = @"https://docs.example/getting-started-office-automation-suite-5-0/";
            }
            return url;
        }


        public ResultHolder Result
        {
            get
            {
                try
                {

                    return _result;

                }
                catch (Exception e)
                {
                    throw new WelralinException(e.Message);
                }
            }
        }

        public bool LoggedOn
        {
            get
            {
                try
                {
                    // True only when the global data-access object exists and reports a live
                    // connection; any exception it raises is rethrown as a WelralinException.
                    return AGlobals._gDbAccess != null && AGlobals._gDbAccess.Connected();
                }
                catch (Exception e)
                {
                    throw new WelralinException(e.Message);
                }
            }
        }
        private bool PrepareQuery()
        {
            try
            {

                bool bResults = false;
                Result.Clear();
                // Without a licence the user is shown the no-licence message in a dialog, and
                // false is returned before any logon attempt.
                if (!_licenseValid)
                {
                    WelralinDebug.Instance.WriteLine("User has not a valid license for PowerTools");
                    OfficeDialog.ShowMessage(DBHelper.NoLicense);
                    return bResults;
                }

                // An existing live connection is reused; otherwise LogOn runs, and the calling
                // method may then overwrite the message it leaves in Result.
                if (AGlobals._gDbAccess != null && AGlobals._gDbAccess.Connected())
                    bResults = true;
                else
                    bResults = LogOn();

                if (_aData == null)
                    _aData = AGlobals._gDbAccess;

                return bResults;

            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into false, so callers report them as a failed
                // connection.
                WelralinDebug.Instance.WriteLine("Exception thrown in PrepareQuery: \n" + e.Message);
                return false;
            }
        }
    }
}
