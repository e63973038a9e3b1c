// HTML to RTF for the body of a meeting request: the HTML that Markdig writes (paragraphs, headings,
// bold, italic, underline, lists, links, code, quotes, rules) becomes the same text in RTF.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace MarkupConverter
{
    public class MarkupConverter
    {
        /// <summary>
        /// Three alternatives: a tag with an optional slash, a name and raw attributes; a run of
        /// text; or a lone '&lt;' that starts no tag. Group 2 succeeds only for tags.
        /// </summary>
        private static readonly Regex Token = new Regex(@"<(/?)(\w+)([^>]*)>|[^<]+|<", RegexOptions.Compiled);
        /// <summary>
        /// Only double-quoted href values are found; for any other form the captured URL is empty.
        /// </summary>
        private static readonly Regex Href = new Regex(@"href\s*=\s*""([^""]*)""", RegexOptions.IgnoreCase);

        public string ConvertHtmlToRtf(string html)
        {
            // Font 0 is Calibri for text and font 1 is Courier New for code; \fs22 is in
            // half-points, so 11 pt.
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Calibri;}{\f1 Courier New;}}\f0\fs22 ");
            var lists = new Stack<int>();   // 0 for a bulleted list, else the next number
            var links = new Stack<string>();
            bool pre = false;
            // A null input produces only the header and the closing brace.
            foreach (Match m in Token.Matches(html ?? string.Empty))
            {
                if (!m.Groups[2].Success)
                {
                    if (!pre && m.Value.Trim().Length == 0 && m.Value.Contains("\n")) continue;   // line breaks between blocks
                    string text = WebUtility.HtmlDecode(m.Value);
                    // Entities are decoded before whitespace collapses, so "a \n  b" becomes "a b"
                    // outside pre; inside pre, newlines reach Escape and become \line.
                    if (!pre) text = Regex.Replace(text, @"\s+", " ");
                    Escape(rtf, text);
                    continue;
                }
                bool close = m.Groups[1].Value == "/";
                string tag = m.Groups[2].Value.ToLowerInvariant();
                // Tags not listed below produce no output of their own, but their inner text is
                // still written.
                switch (tag)
                {
                    case "p": if (close) rtf.Append(@"\par\par "); break;
                    case "br": rtf.Append(@"\line "); break;
                    case "hr": rtf.Append(@"\par\brdrb\brdrs\brdrw10\brsp20 \par\pard "); break;
                    case "h1": case "h2": case "h3": case "h4": case "h5": case "h6":
                        // The size in half-points comes from the heading digit: h1 gives 36 (18
                        // pt), h3 gives 36 - 4 = 32, and h6 gives 26.
                        rtf.Append(close ? @"}\par\par " : @"{\b\fs" + (36 - 2 * (tag[1] - '1')) + " ");
                        break;
                    case "strong": case "b": rtf.Append(close ? "}" : @"{\b "); break;
                    case "em": case "i": rtf.Append(close ? "}" : @"{\i "); break;
                    case "u": rtf.Append(close ? "}" : @"{\ul "); break;
                    case "code": rtf.Append(close ? "}" : @"{\f1 "); break;
                    case "pre": pre = !close; if (close) rtf.Append(@"\par "); break;
                    // A quote is indented by 720 twips, half an inch, until its closing tag resets
                    // the paragraph.
                    case "blockquote": rtf.Append(close ? @"\pard " : @"\li720 "); break;
                    case "ul": case "ol":
                        // Only closing the outermost list ends the list paragraph; closing a
                        // nested list just drops its counter.
                        if (close) { if (lists.Count > 0) lists.Pop(); if (lists.Count == 0) rtf.Append(@"\pard\par "); }
                        else lists.Push(tag == "ol" ? 1 : 0);
                        break;
                    case "li":
                        if (close) { rtf.Append(@"\par "); break; }
                        // The top counter is popped, used, and pushed back incremented, so an ol's
                        // first item prints "1." and leaves 2. The indent is 360 twips per nesting
                        // level, so an item of a list inside a list gets \li720. An li outside any
                        // list prints a bullet.
                        int number = lists.Count > 0 ? lists.Pop() : 0;
                        rtf.Append(@"\pard\li" + (360 * (lists.Count + 1)) + @"\fi-360 ").Append(number > 0 ? number + ".\\tab " : @"\bullet\tab ");
                        lists.Push(number > 0 ? number + 1 : 0);
                        break;
                    case "a":
                        // The href is pushed on the opening tag and written after the underlined
                        // text on the closing tag, so <a href="x">site</a> becomes an underlined
                        // "site" followed by " (x)".
                        if (!close) { links.Push(Href.Match(m.Groups[3].Value).Groups[1].Value); rtf.Append(@"{\ul "); break; }
                        string url = links.Count > 0 ? links.Pop() : string.Empty;
                        rtf.Append("}");
                        if (url.Length > 0) { rtf.Append(" ("); Escape(rtf, WebUtility.HtmlDecode(url)); rtf.Append(")"); }
                        break;
                }
            }
            return rtf.Append("}").ToString();
        }

        private static void Escape(StringBuilder rtf, string text)
        {
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}') rtf.Append('\\').Append(c);
                else if (c == '\n') rtf.Append(@"\line ");
                else if (c > 127) rtf.Append(@"\u").Append((short)c).Append('?');
                else rtf.Append(c);
            }
        }
    }
}
