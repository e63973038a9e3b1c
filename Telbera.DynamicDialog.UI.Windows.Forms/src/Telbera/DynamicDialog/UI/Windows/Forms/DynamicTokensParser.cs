/*
 * Replaces "[@key.property]" tokens in a string with values from a generated UI. When the key
 * matches a dynamic mapping, the mapped control is asked for the named property; otherwise the
 * dynamic parameters supply the value by key. Each pass replaces the first token and scans the
 * text again, so inserted values that hold tokens are expanded too. A key that reappears inside
 * its own expansion throws. Every exception is caught and returned as a failed result holding the
 * text replaced so far. A null value stops parsing the same way.
 */
using Telbera.DynamicDialog.UI.Windows.Forms.Controls;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telbera.DynamicDialog.UI.Windows.Forms
{
    public static class DynamicTokensParser
    {
        private const string startToken = "[@";
        private const string endToken = "]";

        public static DynamicTokensParserResult ParseDynamicTokens(GeneratedUI ui, string input)
        {
            Log.WriteLine("Parsing dynamic tokens");
            DynamicTokensParserResult result = new DynamicTokensParserResult(input);
            List<Match> tokens = GetTokens(input);

            Log.WriteLine("Found {0} tokens", tokens.Count);

            try
            {
                if (tokens.Count == 0)
                {
                    // Text without tokens is returned unchanged and counts as a success.
                    result.SuccessfullyParsed = true;
                    return result;
                }

                // Tokens are found again after each replacement because inserting a value shifts
                // later indexes; a value that itself holds a token gets expanded on the next pass.
                // Each inserted value's token key is kept with the length of the text after it, so a
                // token met again inside its own value (directly or through other values) is known.
                List<KeyValuePair<string, int>> expanding = new List<KeyValuePair<string, int>>();
                while (tokens.Count > 0)
                {
                    Match token = tokens.First();
                    bool abortParsing = false;

                    ProcessToken(token, ui, result, expanding, ref abortParsing);

                    if (abortParsing)
                    {
                        return result;
                    }

                    tokens = GetTokens(result.ParserResults);
                }
                return result;
            }
            catch
            {
                // Any exception, such as a malformed or unknown token, returns the partly replaced
                // text marked as failed.
                result.SuccessfullyParsed = false;
                return result;
            }
        }

        private static List<Match> GetTokens(string input)
        {
            // The lazy match runs from "[@" to the first "]" after it.
            MatchCollection regexMatches = Regex.Matches(input, @"\[@.+?\]");
            List<Match> tokens = new List<Match>();

            foreach (Match match in regexMatches)
            {
                tokens.Add(match);
            }

            return tokens;
        }

        private static void ProcessToken(Match token, GeneratedUI ui, DynamicTokensParserResult result, List<KeyValuePair<string, int>> expanding, ref bool abortParsing)
        {
            // Worked example: for "[@Name.Text]", start is 0+2=2 and "]" sits at 11, so the length
            // is 11-2=9 and the key is "Name.Text".
            int start = token.Value.IndexOf(startToken, StringComparison.Ordinal) + startToken.Length;
            int end = token.Value.IndexOf(endToken, StringComparison.Ordinal) - start;
            string key = token.Value.Substring(start, end);
            string[] keyItems = key.Split('.');

            // A key with no dot, such as "Name", or more than one, such as "a.b.c", throws, which
            // fails the whole parse.
            if (keyItems.Length != 2)
            {
                throw new ArgumentException("Malformed property token");
            }

            string propertyKey = keyItems[0];
            string propertyName = keyItems[1];

            Log.WriteLine("Parsed token: {0}", key);

            // Values that end at or before this token are done; a key still being expanded would
            // insert this token again and again.
            expanding.RemoveAll(e => result.ParserResults.Length - e.Value <= token.Index);
            if (expanding.Any(e => e.Key == key))
            {
                throw new ArgumentException(string.Format("Dynamic token {0} refers back to its own key", token.Value));
            }

            object keyValue = null;

            // A mapping takes precedence over a dynamic parameter that has the same key. For
            // parameters, the property name is not used.
            DynamicMapping map = ui.DynamicMappings.FirstOrDefault(f => f.Key == propertyKey);
            if (map == null)
            {
                if (ui.DynamicParameters.ContainsKey(propertyKey))
                {
                    keyValue = ui.DynamicParameters[propertyKey];
                }
                else
                {
                    throw new ArgumentException(string.Format("Control with key {0} could not be found when parsing dynamic token {1}", propertyKey, token.Value));
                }
            }

            if (keyValue == null && map != null)
            {
                IGeneratedControl control = map.WindowsFormsControl.Control as IGeneratedControl;
                if (control == null)
                {
                    throw new NotSupportedException("All controls must inherit from IGeneratedControl");
                }

                keyValue = control.GetValue(propertyName);
            }

            // A missing value leaves the earlier replacements in place and stops further parsing.
            if (keyValue == null)
            {
                result.SuccessfullyParsed = false;
                abortParsing = true;
                return;
            }

            // The length after the token is recorded before the replacement; later replacements
            // only happen at or after this point.
            expanding.Add(new KeyValuePair<string, int>(key, result.ParserResults.Length - token.Index - token.Length));
            result.ParserResults = result.ParserResults.Remove(token.Index, token.Length);
            result.ParserResults = result.ParserResults.Insert(token.Index, keyValue.ToString());
            result.SuccessfullyParsed = true;
        }

        /// <summary>
        /// Holds the text as replaced so far and whether the last step succeeded.
        /// </summary>
        public class DynamicTokensParserResult
        {
            public DynamicTokensParserResult()
            {
            }

            public DynamicTokensParserResult(string parserResults)
            {
                ParserResults = parserResults;
            }

            public string ParserResults { get; set; }

            public bool SuccessfullyParsed { get; set; }
        }
    }
}
