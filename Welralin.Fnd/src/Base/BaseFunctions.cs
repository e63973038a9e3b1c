using System.IO;
using System.Text.RegularExpressions;

namespace Welralin.Fnd.Base
{
    public static class BaseFunctions
    {
        // The server's name of a checked-out file: <no>-<sheet>-<rev>-<TYPE>[.<ext>]; the number may hold dashes.
        private static readonly Regex CheckOutName = new Regex(@"^(?<no>.+)-(?<sheet>[^-]+)-(?<rev>[^-]+)-(?<type>[A-Z_]+)(\.(?<ext>[^.]+))?$");

        /// <summary>Whether the file name is one the ERP gave a checked-out file; the document's id parts when it is.</summary>
        public static bool GetDocIDFromFileName(string fileName, out string docNo, out string docSheet, out string docRev, out string docType, out string fileExt)
        {
            Match match = CheckOutName.Match(Path.GetFileName(fileName ?? string.Empty));
            docNo = match.Groups["no"].Value;
            docSheet = match.Groups["sheet"].Value;
            docRev = match.Groups["rev"].Value;
            docType = match.Groups["type"].Value;
            fileExt = match.Groups["ext"].Value;
            return match.Success;
        }
    }
}
