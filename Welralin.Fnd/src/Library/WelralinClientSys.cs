using System;

namespace Welralin.Fnd.Library
{
    /// <summary>
    /// The ERP's attribute strings (NAME chr(31) VALUE chr(30) ...) and key references (KEY=VALUE^...).
    /// </summary>
    public static class WelralinClientSys
    {
        public const char FieldSeparator = (char)31;
        public const char RecordSeparator = (char)30;

        public static string AddToAttr(string attr, string name, string value) =>
            (attr ?? string.Empty) + name + FieldSeparator + value + RecordSeparator;

        public static string AddToAttrEmptyValue(string attr, string name) => AddToAttr(attr, name, string.Empty);

        /// <summary>The value of a key in a key reference ("ORDER_NO=1^LINE=2^"); empty when the key is absent.</summary>
        public static string GetKeyReferenceValue(string key, string keyRef)
        {
            foreach (string part in (keyRef ?? string.Empty).Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = part.IndexOf('=');
                if (i > 0 && part.Substring(0, i) == key)
                    return part.Substring(i + 1);
            }
            return string.Empty;
        }
    }
}
