/*
 * Declares the COM interfaces for building a database command. A list of bind variables holds
 * named values, each with a data type and a direction. A command carries those variables plus
 * column attributes, an object id and version, a package and method name or a command string, an
 * operation and action, an owner and a result holder.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;

namespace ZenviVio.DB.DBCommand
{
    public interface IBindVariables : IComInterface
    {
        /// <summary>
        /// Type defaults to Text and direction to In when a caller leaves them out, so a plain
        /// Add(name, value) declares an input text variable.
        /// </summary>
        [DispId(0)]
        void Add(string name, object value, DataType type = DataType.Text, Direction direction = Direction.In);
        [DispId(1)]
        void Remove(DBAttribute attribute);
        [DispId(2)]
        void RemoveAt(int index);
        [DispId(3)]
        void Clear();
        [DispId(4)]
        DBAttribute Attributes(string name);
        [DispId(5)]
        ArrayList GetAttributesByType(DataType dataType);
        [DispId(6)]
        ArrayList GetAttributesByDirection(Direction direction);
        [DispId(7)]
        ArrayList Variables { get; }
    }

    public interface IDBAttribute : IComInterface
    {
        [DispId(0)]
        object Value { get; set; }
        [DispId(1)]
        string Name { get; set; }
        [DispId(2)]
        Direction Direction { get; set; }
        [DispId(3)]
        DataType Type { get; set; }
    }

    public interface IDBCommand : IComInterface
    {
        [DispId(0)]
        BindVariables BindVariables { get; }
        [DispId(1)]
        DBAttribute[] Columns { get; set; }
        [DispId(2)]
        string OBJID { get; set; }
        [DispId(3)]
        string OBJVERSION { get; set; }
        [DispId(4)]
        string PackageName { get; set; }
        [DispId(5)]
        string MethodName { get; set; }
        [DispId(6)]
        string CommandString { get; set; }
        [DispId(7)]
        Operation OperationType { get; set; }
        [DispId(8)]
        Action Action { get; set; }
        [DispId(9)]
        ResultHolder Result { get; }
        [DispId(10)]
        string AppOwner { get; set; }
        [DispId(11)]
        void Clear();
        [DispId(12)]
        string GetCommand();
        [DispId(13)]
        string GetParameterList();
        /// <summary>
        /// As with the bind variable Add, the type defaults to Text when omitted.
        /// </summary>
        [DispId(14)]
        void AddColumn(string name, object value, DataType type = DataType.Text);
        /// <summary>
        /// The parameter is an object so one call can look up an attribute either by position or by
        /// name.
        /// </summary>
        [DispId(15)]
        DBAttribute Field(object indexOrName);
        [DispId(16)]
        DataField[] DataRow();
    }
}
