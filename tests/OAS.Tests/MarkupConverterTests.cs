/*
 * Converts HTML made by Markdig into RTF. Headings become bold 36 half-point text, strong text and
 * inline <b> tags become \b groups, braces are escaped, and list items start with a bullet and a
 * tab.
 */
using Xunit;

namespace OAS.Tests
{
    public class MarkupConverterTests
    {
        [Fact]
        public void A_meeting_body_in_Markdown_becomes_RTF()
        {
            string html = Markdig.Markdown.ToHtml("# Agenda\n\nBring **the {pump}** report\n\n- Grüße\n- <b>x</b>");

            string rtf = new MarkupConverter.MarkupConverter().ConvertHtmlToRtf(html);

            Assert.StartsWith(@"{\rtf1", rtf);
            Assert.EndsWith("}", rtf);
            Assert.Contains(@"{\b\fs36 Agenda}", rtf);
            Assert.Contains(@"Bring {\b the \{pump\}} report", rtf);
            Assert.Contains(@"\bullet\tab Gr\u252?\u223?e", rtf);
            Assert.Contains(@"\bullet\tab {\b x}", rtf);
        }
    }
}
