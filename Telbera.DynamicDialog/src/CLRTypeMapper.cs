/*
 * Maps a type name, matched without regard to case, to a ControlType holding a lowercase name and
 * the matching CLR type. Only string, bool, int and string[] are recognised, and anything else
 * yields null.
 */
using Telbera.DynamicDialog.Models;
using System;

namespace Telbera.DynamicDialog
{
    public static class CLRTypeMapper
    {
        private static ControlType MapCLRType(Type clrType)
        {
            if (clrType == typeof(string))
            {
                return new ControlType("string", clrType);
            }
            else if (clrType == typeof(bool))
            {
                return new ControlType("bool", clrType);
            }
            else if (clrType == typeof(int))
            {
                return new ControlType("int", clrType);
            }
            else if (clrType == typeof(string[]))
            {
                return new ControlType("string[]", clrType);
            }

            return null; // Return null for unsupported data types
        }

        public static ControlType MapDynamicType(string name)
        {
            // ToLower uses the current culture, and a null name throws here. For example, "Bool"
            // becomes "bool", goes to MapCLRType(typeof(bool)) and returns ControlType("bool",
            // typeof(bool)).
            switch (name.ToLower())
            {
                case "string":
                    return MapCLRType(typeof(string));
                case "bool":
                    return MapCLRType(typeof(bool));
                case "int":
                    return MapCLRType(typeof(int));
                case "string[]":
                    return MapCLRType(typeof(string[]));
                default:
                    return null; // Return null for unsupported ControlTypes
            }
        }

    }

}
