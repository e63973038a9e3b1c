/*
 * Holds shared table names, exception message texts and small enumerations for the binding layer.
 * The enumerations cover Excel formula token kinds and subtypes, connection, row and verification
 * states, list-of-values kinds and serializer output forms.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenviVio.Bindings.BindingObject
{
    [ComVisible(false)]
    public static class Constants
    {
        public const string SOURCEDATATABLENAME = "SourceDataTable";
        public const string MIRRORDATATABLENAME = "MirrorDataTable";

        public const string BINDINGOBJECTMUSTBEINITIALIZED_EX =
            "The BindingObject must be initialized before it can be filled with data.";

        public const string UNKNOWNCONNECTIONSTATE_EX =
            "Unkown connection state, the execution will be aborted.";

        public const string COLUMNNAMEREQUIRED_EX =
            "A column Name is required!";
    }

    public enum ExcelFormulaTokenSubtype
    {
        Nothing, Start, Stop, Text, Number, Logical, Error, Range, Math, Concatenation, Intersection, Union
    }
    
    public enum ExcelFormulaTokenType
    {
        Noop, Operand, Function, Subexpression, Argument, OperatorPrefix, OperatorInfix, OperatorPostfix, Whitespace, Unknown
    }
    public enum ConnectionState
    {
        Online, Offline, Unknown
    }
    public enum LovType
    {
        /// <summary>
        /// Sql has the same underlying value as Online, so any code that compares or switches on
        /// these values cannot tell the two apart.
        /// </summary>
        Online, Range, Sql = Online
    }
    public enum RowState
    {
        MODIFY, NEW, REMOVE, UNCHANGED
    }
    public enum SerializerTargetOutput
    {
        Xml, Base64
    }

    public enum VerificationResult
    {
        Identical, Mismatch, Unknown
    }
}
