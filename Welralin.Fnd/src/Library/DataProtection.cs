// Kept here until Welralin.Fnd.csproj references System.Security; then it moves to Welralin.Fnd/src/Library.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Welralin.Fnd.Library
{
    // Stored passwords (PasswordHash of an environment): encrypted for the current user with DPAPI, kept as Base64.
    public static class DataProtection
    {
        public static string Protect(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        public static string Unprotect(string protectedText)
        {
            if (string.IsNullOrEmpty(protectedText)) return string.Empty;
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, DataProtectionScope.CurrentUser));
        }
    }
}
