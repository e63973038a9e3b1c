/*
 * Lets COM callers manage the bind variables of one underlying data-access command by reading and
 * writing that command's Columns list directly, with no list of its own. Add converts the caller's
 * type and direction enums through DBHelper and keeps one entry per name. The query members build
 * new ZenviVio DBAttribute objects, so changing what they return leaves the command untouched.
 * Most members rethrow any failure as a WelralinException that carries only the message.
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
    [Guid("51579728-330A-4C5C-BC44-B14FA6B40B83")]
    [ComSourceInterfaces(typeof(IBindVariables))]
    public class BindVariables : IBindVariables, IComInterface
    {
        /// <summary>
        /// When DBCommand creates this wrapper, both share this command's Columns list, so
        /// variables added here show up in that class's column members and the other way round.
        /// </summary>
        private readonly global::Welralin.Fnd.DataAccess.DBCommand _command;

        public BindVariables(global::Welralin.Fnd.DataAccess.DBCommand command)
        {
            _command = command;
        }

        public void Add(string name, object value, DataType type = DataType.Text,
            Direction direction = Direction.In)
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                    throw new ArgumentException(Resources.BindVariables_InvalidVariableName, "Name");
                // A null value is stored as an empty string, so an entry never holds null; for
                // example Add("P", null) stores P = "" with type Text.
                switch (value)
                {
                    case null:
                        value = "";
                        break;
                }

                var myAttrType = DBHelper.EnumToAttrType(type);
                var attrDirection = DBHelper.EnumToAttrDirection(direction);

                var attr = new global::Welralin.Fnd.DataAccess.DBAttribute(name, value, myAttrType, attrDirection);
                // Names are unique and compared case-sensitively: a new name is appended, while a
                // repeated name removes the old entry and appends the new one, which moves it to
                // the end, e.g. A, B, C followed by Add("A", 5) gives B, C, A with A holding 5.
                if (_command.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().All(a => a.Name != attr.Name))
                {
                    _command.Columns.Add(attr);
                    return;
                }

                var existingAttribute =
                    _command.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().Single(a => a.Name == attr.Name);
                _command.Columns.Remove(existingAttribute);
                _command.Columns.Add(attr);
            }
            catch (Exception ex)
            {
                // Every failure, including the empty-name argument error above, reaches the macro
                // as a WelralinException that carries only the message text.
                throw new WelralinException(ex.Message);
            }
        }

        public void Remove(DBAttribute attribute)
        {
            try
            {
                // Matching is by name only, so the argument need not be the object that was added;
                // if no column has that name, the list is asked to remove null and the named
                // entries stay in place.
                var attr = _command.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>()
                    .SingleOrDefault(a => a.Name == attribute.Name);

                _command.Columns.Remove(attr);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        public void RemoveAt(int index)
        {
            try
            {
                _command.Columns.RemoveAt(index);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        public void Clear()
        {
            try
            {
                _command.Columns.Clear();
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the entry by exact name and returns a new ZenviVio DBAttribute, with direction
        /// and type converted back through DBHelper.
        /// </summary>
        public DBAttribute Attributes(string name)
        {
            try
            {
                var atr = _command.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().SingleOrDefault(a => a.Name == name);
                return new DBAttribute
                {
                    Name = atr?.Name, Value = atr?.Value, Direction = DBHelper.WelralinDirectionToEnum(atr.Direction),
                    Type = DBHelper.WelralinDataTypeToEnum(atr.Type)
                };
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Each stored type is compared with DBHelper's mapping of dataType, so a column matches
        /// only when its underlying type equals that mapped value; the matches come back as new
        /// objects in stored order, wrapped in an ArrayList for COM callers.
        /// </summary>
        public ArrayList GetAttributesByType(DataType dataType)
        {
            return new ArrayList(_command.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>()
                .Where(attr => attr.Type == DBHelper.EnumToAttrType(dataType)).Select(a => new DBAttribute
                {
                    Direction = DBHelper.WelralinDirectionToEnum(a.Direction), Name = a.Name,
                    Type = DBHelper.WelralinDataTypeToEnum(a.Type), Value = a.Value
                }).ToList());
        }

        public ArrayList GetAttributesByDirection(Direction direction)
        {
            return new ArrayList(_command.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>()
                .Where(c => c.Direction == DBHelper.EnumToAttrDirection(direction)).Select(a => new DBAttribute
                {
                    Direction = DBHelper.WelralinDirectionToEnum(a.Direction), Name = a.Name,
                    Type = DBHelper.WelralinDataTypeToEnum(a.Type), Value = a.Value
                }).ToList());
        }

        /// <summary>
        /// Rebuilt on every read, so each access returns a fresh ArrayList snapshot in insertion
        /// order, and adding to that list does not add a bind variable.
        /// </summary>
        public ArrayList Variables =>
            new ArrayList(_command.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().Select(a => new DBAttribute
                {
                    Direction = DBHelper.WelralinDirectionToEnum(a.Direction), Name = a.Name,
                    Type = DBHelper.WelralinDataTypeToEnum(a.Type), Value = a.Value
                })
                .ToList());
    }
}
