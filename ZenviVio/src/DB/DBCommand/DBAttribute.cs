/*
 * Wraps one underlying data-access attribute for COM callers, exposing its value, name, direction
 * and type. Value and Name pass straight through, while Direction and Type are converted through
 * DBHelper on every get and set. Each accessor turns any failure into a WelralinException holding
 * only the message, so callers see a single exception type. BindVariables fills these wrappers
 * through their setters when it copies a command's columns.
 */
using System;
using System.Runtime.InteropServices;
using Welralin.Fnd.DataAccess;

namespace ZenviVio.DB.DBCommand
{
    /// <summary>
    /// COM-visible wrapper holding its own underlying attribute; instances built by the list
    /// methods are copies, not views onto the command's columns.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("FAFD69F6-1B04-4A7F-BCCF-4674109CD27A")]
    [ComSourceInterfaces(typeof(IDBAttribute))]
    public class DBAttribute : IDBAttribute, IComInterface
    {
        /// <summary>
        /// Readonly and created once in the constructor, so every property reads and writes the
        /// same underlying instance for the wrapper's whole life.
        /// </summary>
        private readonly global::Welralin.Fnd.DataAccess.DBAttribute _welralinAttribute;

        public DBAttribute()
        {
            // Only the parameterless constructor runs here; each property keeps the underlying
            // default until a caller assigns it.
            _welralinAttribute = new global::Welralin.Fnd.DataAccess.DBAttribute();
        }

        public object Value
        {
            get
            {
                try
                {
                    return _welralinAttribute.Value;
                }
                catch (Exception ex)
                {
                    // Only ex.Message survives this catch; the original exception type and stack
                    // trace are dropped at this boundary.
                    throw new WelralinException(ex.Message);
                }
            }
            set
            {
                try
                {
                    // Stored as given: unlike BindVariables.Add, no null-to-empty substitution
                    // happens here.
                    _welralinAttribute.Value = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        public string Name
        {
            get
            {
                try
                {
                    return _welralinAttribute.Name;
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
                    // BindVariables.Remove matches on this name alone, so setting it decides which
                    // command column a later Remove call deletes.
                    _welralinAttribute.Name = value;
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Direction is converted through DBHelper on both get and set, so only values DBHelper can
        /// map round-trip.
        /// </summary>
        public Direction Direction
        {
            get
            {
                try
                {
                    return DBHelper.WelralinDirectionToEnum(_welralinAttribute.Direction);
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
                    // Uses the same mapping as BindVariables.Add, so a direction set here lines up
                    // with the values stored on the command's columns.
                    _welralinAttribute.Direction = DBHelper.EnumToAttrDirection(value);
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Type goes through the same DBHelper conversions; any mapping failure surfaces as a
        /// WelralinException.
        /// </summary>
        public DataType Type
        {
            get
            {
                try
                {
                    return DBHelper.WelralinDataTypeToEnum(_welralinAttribute.Type);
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
                    // Uses the same mapping as BindVariables.Add, so a type set here lines up with
                    // what GetAttributesByType compares against.
                    _welralinAttribute.Type = DBHelper.EnumToAttrType(value);
                }
                catch (Exception ex)
                {
                    throw new WelralinException(ex.Message);
                }
            }
        }
    }
}
