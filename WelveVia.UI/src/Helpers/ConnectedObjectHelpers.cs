using System.Linq;
using Welralin.Fnd.Library;

namespace WelveVia.UI
{
    /// <summary>Key handling of connected objects for the web-client links of the result views.</summary>
    public static class ConnectedObjectHelpers
    {
        /// <summary>
        /// The search condition of a web-client link from a key reference: "ORDER_NO=1^LINE=2^" with the
        /// keys ORDER_NO and LINE gives "ORDER_NO = '1' AND LINE = '2'".
        /// </summary>
        public static string GetParametersStringForUrl(string keyValue, string[] keyNames)
        {
            return string.Join(" AND ", (keyNames ?? new string[0]).Select(k => $"{k} = '{WelralinClientSys.GetKeyReferenceValue(k, keyValue)}'"));
        }
    }
}
