using System.Collections;
using System.Linq;
using Welralin.Fnd.Base;

namespace Welralin.Fnd.DataAccess
{
    // A PL/SQL block and its bind variables; Columns are read back by position after the run.
    // Without a block, PackageName.MethodName is called with the columns; a base command calls the
    // package's New__/Modify__/Remove__ with them as its attribute string.
    public class DBCommand
    {
        public string CommandString { get; set; }
        public ArrayList Columns { get; set; } = new ArrayList();
        public WELRALINOperationType OperationType { get; set; }
        public WELRALINAction Action { get; set; } = WELRALINAction.Do;
        public string AppOwner { get; set; }
        public string PackageName { get; set; }
        public string MethodName { get; set; }
        public string OBJID { get; set; }
        public string OBJVERSION { get; set; }

        public string GetParameterList() => string.Join(", ", Columns.Cast<DBAttribute>().Select(a => ":" + a.Name));

        public string GetCommand() => !string.IsNullOrEmpty(CommandString)
            ? CommandString
            : string.Format("{0}.{1}.{2}({3})", string.IsNullOrEmpty(AppOwner) ? "&AO" : AppOwner, PackageName, MethodName, GetParameterList());
    }

    // A bind variable of a query run by RunSQLQuery (:Name in the statement).
    public class DBSQLParameter
    {
        protected DBSQLParameter() { }

        public DBSQLParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    // One bind variable of a DBCommand (:Name in the block); output values are written back to Value.
    public class DBAttribute : DBSQLParameter
    {
        public DBAttribute() { }

        public DBAttribute(string name, object value)
            : this(name, value, WELRALINAttrType.String, WELRALINAttrDirection.Input) { }

        public DBAttribute(string name, object value, WELRALINAttrType type)
            : this(name, value, type, WELRALINAttrDirection.Input) { }

        public DBAttribute(string name, object value, WELRALINAttrType type, WELRALINAttrDirection direction)
            : base(name, value)
        {
            Type = type;
            Direction = direction;
        }

        public WELRALINAttrType Type { get; set; }
        public WELRALINAttrDirection Direction { get; set; }
    }

    // The state of the last statement: Success, the server's message and the statement that failed.
    public class DBResult
    {
        public bool Success { get; set; } = true;
        public string LastErrorMessage { get; set; } = string.Empty;
        public string LastMessage { get; set; } = string.Empty;
        public string LastMessage2 { get; set; } = string.Empty;
    }
}
