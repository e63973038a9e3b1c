using System;

namespace Welralin.Fnd.Base
{
    /// <summary>Settings store booleans as "True"/"False"; older ones as "Yes"/"No", "1"/"0", "Y"/"N".</summary>
    public static class WelralinString
    {
        public static string BoolToString(bool value) => value ? "True" : "False";

        /// <summary>True when the text says so; any other text is false.</summary>
        public static bool StrToBoolT(string value) => IsTrue(value);

        /// <summary>False only when the text says so; any other text is true.</summary>
        public static bool StrToBoolF(string value) => !IsFalse(value);

        private static bool IsTrue(string value)
        {
            switch ((value ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "TRUE": case "YES": case "Y": case "1": case "ON": return true;
                default: return false;
            }
        }

        private static bool IsFalse(string value)
        {
            switch ((value ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "FALSE": case "NO": case "N": case "0": case "OFF": return true;
                default: return false;
            }
        }
    }

    public static class WelralinConvert
    {
        /// <summary>
        /// The ERP keeps the FTP password of a file repository as the server stored it. The ERP
        /// stand-in (stubs/erp) stores it unencrypted, so it is handed on unchanged.
        /// </summary>
        public static string DecryptIfsPassword(string password) => password ?? string.Empty;
    }
}
