/*
 * Wraps one underlying data-access command for COM callers, passing object identity, package,
 * method, command text, owner, operation and action through to it and converting between the
 * ZenviVio enums and the underlying ones. Each constructor builds a BindVariables over the same
 * underlying command, so columns added by AddColumn, by BindVariables.Add or by the Columns setter
 * all live in one list that Field, DataRow and Columns read back. Reads return new DBAttribute or
 * DataField objects, not the stored entries. Almost every member catches any exception and
 * rethrows a WelralinException with only the original message, which drops the original exception
 * type and stack trace.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using ZenviVio.Properties;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;

namespace ZenviVio.DB.DBCommand
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B3408EC0-6524-41e5-BC1C-E6EFDF6F0938")]
    [ComSourceInterfaces(typeof(IDBCommand))]
    public class DBCommand : IDBCommand, IComInterface
    {
        /// <summary>
        /// Built in each constructor over _cmd, so it works on the same Columns list as this
        /// class's own column members.
        /// </summary>
        private readonly BindVariables _bindVariables;

        public BindVariables BindVariables => _bindVariables;

        /// <summary>
        /// Created with the object, so the constructors can set the package and method on it before
        /// the bind-variable wrapper is built over it.
        /// </summary>
        private global::Welralin.Fnd.DataAccess.DBCommand _cmd = new global::Welralin.Fnd.DataAccess.DBCommand();
        /// <summary>
        /// Handed out unchanged by Result; this class only exposes the instance and never replaces
        /// it.
        /// </summary>
        private readonly ResultHolder _result = new ResultHolder();

        public DBCommand()
        {
            _bindVariables = new BindVariables(_cmd);
        }

        /// <summary>
        /// Sets only the package name and leaves the method name as the underlying command has it.
        /// </summary>
        public DBCommand(string package)
        {
            _cmd.PackageName = package;
            _bindVariables = new BindVariables(_cmd);
        }

        public DBCommand(string package, string method)
        {
            _cmd.PackageName = package;
            _cmd.MethodName = method;
            _bindVariables = new BindVariables(_cmd);
        }
        
        public string GetCommand()
        {
            try
            {
                return _cmd.GetCommand();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        public string GetParameterList()
        {
            try
            {
                return _cmd.GetParameterList();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }
        
        /// <summary>
        /// Follows the same replace-by-name rule as BindVariables.Add, with two differences: an
        /// empty name raises a WelralinException directly, and the attribute is built without a
        /// direction, so the underlying constructor's default applies.
        /// </summary>
        public void AddColumn(string name, object value, DataType type = DataType.Text)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                    throw new WelralinException(Resources.BindVariables_InvalidVariableName);
                // Null becomes an empty string, so a column never stores null; AddColumn("X",
                // null) yields X = "" of type Text.
                switch (value)
                {
                    case null:
                        value = "";
                        break;
                }

                var myAttrType = DBHelper.EnumToAttrType(type);

                var attr = new global::Welralin.Fnd.DataAccess.DBAttribute(name, value, myAttrType);
                // A repeated name, compared case-sensitively, removes the old entry and appends
                // the new one, which moves it to the end: with columns A, B, AddColumn("A", 1)
                // leaves B, A.
                if (_cmd.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().All(a => a.Name != attr.Name))
                {
                    _cmd.Columns.Add(attr);
                    return;
                }

                var existingAttribute =
                    _cmd.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().Single(a => a.Name == attr.Name);
                _cmd.Columns.Remove(existingAttribute);
                _cmd.Columns.Add(attr);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        public DBAttribute[] Columns
        {
            get
            {
                try
                {
                    // ToArray takes a snapshot of the list before conversion, so the returned
                    // array does not change when columns are later added, removed or cleared.
                    return _cmd.Columns.ToArray().Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().Select(c => new DBAttribute
                    {
                        Name = c.Name, Direction = DBHelper.WelralinDirectionToEnum(c.Direction),
                        Type = DBHelper.WelralinDataTypeToEnum(c.Type), Value = c.Value
                    }).ToArray();
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    // Replaces the whole column list with entries rebuilt from the caller's array,
                    // keeping each element's type and direction; the existing columns are
                    // discarded, not merged. A null array raises an error that surfaces as a
                    // WelralinException.
                    var list = value.ToArray().Select(c => new global::Welralin.Fnd.DataAccess.DBAttribute(c.Name, c.Value,
                        DBHelper.EnumToAttrType(c.Type),
                        DBHelper.EnumToAttrDirection(c.Direction))).ToList();
                    _cmd.Columns = new ArrayList(list);
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public string OBJID
        {
            get
            {
                try
                {
                    return _cmd.OBJID;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    _cmd.OBJID = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public string OBJVERSION
        {
            get
            {
                try
                {
                    return _cmd.OBJVERSION;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    _cmd.OBJVERSION = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public string PackageName
        {
            get
            {
                try
                {
                    return _cmd.PackageName;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    _cmd.PackageName = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public string MethodName
        {
            get
            {
                try
                {
                    return _cmd.MethodName;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    _cmd.MethodName = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public string CommandString
        {
            get
            {
                try
                {
                    return _cmd.CommandString;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    _cmd.CommandString = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public Operation OperationType
        {
            get
            {
                try
                {
                    // Starts at New, so any underlying value other than the three listed reads
                    // back as Operation.New.
                    var operation = Operation.New;
                    switch (_cmd.OperationType)
                    {
                        case WELRALINOperationType.New:
                            operation = Operation.New;
                            break;
                        case WELRALINOperationType.Modify:
                            operation = Operation.Modify;
                            break;
                        case WELRALINOperationType.Remove:
                            operation = Operation.Remove;
                            break;
                    }

                    return operation;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    // Defaults to New, so an Operation value other than New, Modify or Remove is
                    // sent to the underlying command as New.
                    var operation = WELRALINOperationType.New;
                    switch (value)
                    {
                        case Operation.New:
                            operation = WELRALINOperationType.New;
                            break;
                        case Operation.Modify:
                            operation = WELRALINOperationType.Modify;
                            break;
                        case Operation.Remove:
                            operation = WELRALINOperationType.Remove;
                            break;
                    }

                    _cmd.OperationType = operation;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public Action Action
        {
            get
            {
                try
                {
                    // An underlying action other than Check, Do or Prepare reads back as Prepare.
                    var action = Action.Prepare;
                    switch (_cmd.Action)
                    {
                        case WELRALINAction.Check:
                            action = Action.Check;
                            break;
                        case WELRALINAction.Do:
                            action = Action.Do;
                            break;
                        case WELRALINAction.Prepare:
                            action = Action.Prepare;
                            break;
                    }

                    return action;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    // Here the fallback is Check, so an unlisted Action value is stored as Check,
                    // while the getter falls back to Prepare.
                    var action = WELRALINAction.Check;
                    switch (value)
                    {
                        case Action.Check:
                            action = WELRALINAction.Check;
                            break;
                        case Action.Do:
                            action = WELRALINAction.Do;
                            break;
                        case Action.Prepare:
                            action = WELRALINAction.Prepare;
                            break;
                    }

                    _cmd.Action = action;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the same ResultHolder for the lifetime of this object; returning a field cannot
        /// throw, so the catch never runs.
        /// </summary>
        public ResultHolder Result
        {
            get
            {
                try
                {
                    return _result;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }
        
        public global::Welralin.Fnd.DataAccess.DBCommand WelralinDBCommand
        {
            // Returns the live underlying command, not a copy, so changes made through it show up
            // in this object's properties and columns.
            get
            {
                try
                {
                    return _cmd;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    _cmd = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public string AppOwner
        {
            get
            {
                try
                {
                    return _cmd.AppOwner;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    _cmd.AppOwner = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Accepts a zero-based position or a column name: Field(2) returns the third column,
        /// Field("2") looks for a column named "2", and Field(2.5) returns null because its text
        /// does not parse as an int.
        /// </summary>
        public DBAttribute Field(object indexOrName)
        {
            DBAttribute dbAttribute = null;
            int index;
            // Strings are kept off the numeric path, so a name that looks like a number is still
            // looked up by name.
            if (!(indexOrName is string) && int.TryParse(indexOrName.ToString(), out index))
                try
                {
                    // An index outside the list makes the indexer throw, and that error surfaces
                    // as a WelralinException.
                    var attr = (global::Welralin.Fnd.DataAccess.DBAttribute) _cmd.Columns[index];
                    dbAttribute = new DBAttribute
                    {
                        Direction = DBHelper.WelralinDirectionToEnum(attr.Direction),
                        Name = attr.Name,
                        Value = attr.Value,
                        Type = DBHelper.AttrTypeToEnum(attr.Type)
                    };
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }

            // The name lookup uses Single, so a name that is not present raises an error rewrapped
            // as WelralinException rather than returning null.
            if (indexOrName is string name)
                try
                {
                    if (_cmd != null)
                    {
                        var attr = _cmd.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>()
                            .Single(attr2 => attr2.Name == name);
                        dbAttribute = new DBAttribute()
                        {
                            Direction = DBHelper.WelralinDirectionToEnum(attr.Direction), Name = attr.Name,
                            Type = DBHelper.WelralinDataTypeToEnum(attr.Type), Value = attr.Value
                        };
                    }
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }

            return dbAttribute;
        }

        /// <summary>
        /// Empties the shared list, which also removes every variable visible through
        /// BindVariables.
        /// </summary>
        public void Clear()
        {
            try
            {
                _cmd.Columns.Clear();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        public DataField[] DataRow()
        {
            try
            {
                // Returns null when no underlying command is set; otherwise it returns one
                // DataField per column in list order, with the type converted by AttrTypeToVBAType
                // and no direction carried over.
                if (_cmd == null)
                    return null;

                return _cmd.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().Select(f => new DataField
                    {Name = f.Name, Value = f.Value, Type = DBHelper.AttrTypeToVBAType(f.Type)}).ToArray();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }
    }
}
