using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Welralin.Fnd.Globals.TorleRianostics.ReportGenerator
{
    /// <summary>Writes the results of the diagnostic checks as an HTML page (UTF-8).</summary>
    public class HtmlReportGenerator
    {
        public byte[] Generate(IEnumerable<TestResult> results)
        {
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>TorleRianostics</title></head><body>\n");
            html.AppendFormat("<h1>Diagnostic report</h1>\n<p>{0}, {1:yyyy-MM-dd HH:mm:ss}</p>\n", WebUtility.HtmlEncode(Environment.MachineName), DateTime.Now);
            html.Append("<table border=\"1\">\n<tr><th>Test</th><th>Result</th><th>Details</th></tr>\n");
            // The result cell has only two states, green "Passed" or red "Failed"; an empty list
            // gives a table with just its header row.
            foreach (var result in results)
                html.AppendFormat("<tr><td>{0}</td><td style=\"color:{1}\">{2}</td><td>{3}</td></tr>\n",
                    WebUtility.HtmlEncode(result.Name), result.Passed ? "green" : "red", result.Passed ? "Passed" : "Failed", WebUtility.HtmlEncode(result.Details));
            html.Append("</table>\n</body></html>\n");
            // GetBytes adds no byte order mark; the meta tag declares the charset instead.
            return Encoding.UTF8.GetBytes(html.ToString());
        }
    }
}
