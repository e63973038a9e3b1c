/*
 * Turns program arguments into a key/value dictionary, either from the process command line or
 * from the text of an oasexe: protocol link. ArgsFromCustomUrl rewrites a link in args[0] into
 * plain key=value arguments and sets a ref flag, which is what the fromCustomUrl parameter of the
 * parsers expects. GetParametersFromArgs wraps ParseParameters and turns any parse failure into an
 * error dialog and a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using WelralinFndWPF.Controls;
using Oas.Properties;

namespace Oas.Helpers
{
    public static class ArgumentsService
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern string GetCommandLineA();
        public static Dictionary<string, string> GetParametersFromArgs(string[] args, bool fromCustomUrl = false)
        {
            try
            {
                return ParseParameters(args, fromCustomUrl);
            }
            catch (Exception ex)
            {
                // The dialog lists the passed args joined by single spaces, an example command and
                // the exception text, so callers must handle a null dictionary.
                WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nPassed args:\n" + args.Aggregate(string.Empty, (current, s) => current + " " + s).Trim() + "\n\nExample:\n" + Resources.exampleSearchCommand + "\n\n" + ex.Message,
                           null, MessageBoxButton.OK, null, WelralinDialog.MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// The parse behind GetParametersFromArgs, without its dialog (no WPF): throws on a repeated key.
        /// </summary>
        public static Dictionary<string, string> ParseParameters(string[] args, bool fromCustomUrl = false)
        {
            var values = new Dictionary<string, string>();

            // Unless fromCustomUrl is set, args is ignored and the raw command line is parsed,
            // which keeps the quotes around values.
            string cmdLine = Environment.CommandLine;
            // For a link, "oas.exe " stands in as the program path and each & becomes a space, so
            // every pair gets the leading whitespace the key regex needs.
            if (fromCustomUrl) cmdLine = "oas.exe " + string.Join(" ", args).Replace("oasexe:", string.Empty).Replace("&", " ");
            string progPath;

            // A quoted program path ends at its closing quote, inclusive; otherwise it runs up to
            // and including the first space, and is then removed from the text.
            if (cmdLine.StartsWith("\"")) progPath = cmdLine.Substring(0, cmdLine.IndexOf("\"", 1, StringComparison.InvariantCulture) + 1);
            else progPath = cmdLine.Substring(0, cmdLine.IndexOf(" ", 1, StringComparison.InvariantCulture) + 1);

            string parameters = cmdLine.Replace(progPath, string.Empty).Trim();
            // The added space lets the first key match \s\w*= as well.
            parameters = " " + parameters;

            var guid = Guid.NewGuid();
            // Example: ` search=abc name="x y"` becomes GUID abc GUID "x y", split into "", "abc"
            // and "\"x y\"", with keys "search" and "name". A value holding a space followed by
            // word=, is read as a new key.
            var regex = new Regex(@"\s\w*=");
            // Each " key=" is swapped for a fresh GUID and the text split on it; piece 0 is the
            // text before the first key, so piece n + 1 is the value of match n (empty ones kept).
            var splitParameters = regex.Replace(parameters, guid.ToString())
                .Split(new[] { guid.ToString() }, StringSplitOptions.None);
            var matches = regex.Matches(parameters);

            for (var numOfParam = 0; numOfParam < matches.Count; numOfParam++)
            {
                var key = matches[numOfParam].Value.Replace("=", string.Empty).Trim();
                var value = splitParameters[numOfParam + 1].Trim();

                var setValue = value;
                // Only a value both starting and ending with a quote is unwrapped; after that, any
                // inner quotes and "||" sequences are removed too.
                if (value.StartsWith("\"") && value.EndsWith("\""))
                {
                    setValue = value.Substring(1, value.Count() - 2);
                    setValue = setValue.Replace("\"", string.Empty).Replace("||", string.Empty).Trim();
                }

                // A repeated key makes Add throw, which GetParametersFromArgs reports through its
                // dialog.
                values.Add(key, setValue);
            }
            return values;
        }

        /// <summary>
        /// Protocol activation: an oasexe: link in args[0] becomes the arguments it carries.
        /// </summary>
        public static string[] ArgsFromCustomUrl(string[] args, ref bool fromCustomProtocol)
        {
            Uri uriResult;
            if (args.Length > 0 && Uri.TryCreate(args[0], UriKind.Absolute, out uriResult) && string.Equals(uriResult.Scheme, "oasexe", StringComparison.OrdinalIgnoreCase))
            {
                // Seven is the length of "oasexe:", so only the text after the scheme is kept,
                // then URL-decoded.
                string argStr = args[0].Length > 7 ? args[0].Substring(7) : string.Empty;
                argStr = System.Net.WebUtility.UrlDecode(argStr);
                if (!String.IsNullOrEmpty(argStr))
                {
                    // "oasexe:search=abc&name=x" becomes the two arguments "search=abc" and
                    // "name=x"; without an & only args[0] is replaced, with any trailing slashes
                    // cut.
                    if (argStr.Contains('&'))
                    {
                        args = argStr.Split('&').Select(o => o.Trim()).ToArray();
                    }
                    else
                    {
                        args[0] = argStr.TrimEnd('/'); ;
                    }
                }
                // The flag is set for any oasexe: link, even one carrying no arguments, and is
                // never set back to false here.
                fromCustomProtocol = true;
            }
            return args;
        }
    }

}
