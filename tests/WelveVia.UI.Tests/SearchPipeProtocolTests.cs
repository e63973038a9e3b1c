/*
 * Feeds SearchPipeProtocol through a StringReader and a StringWriter in place of pipe streams,
 * with a validator that accepts only the object type Project. Validate reads a release level line
 * and an object type line and writes True or False back. ReadSearchRequest then reads the flags,
 * search text, application type and standard query, and attaches the earlier validation.
 */
using System.IO;
using WelveVia.UI.SearchDialogLogic;
using Xunit;

namespace WelveVia.UI.Tests
{
    /// <summary>The open search dialog's side of the pipes, fed the lines OAS (SearchForDocsCommand) writes.</summary>
    public class SearchPipeProtocolTests
    {
        private static SearchPipeProtocol.Validation Validate(string clientLines, out string answer)
        {
            var writer = new StringWriter();
            // The lambda decides which object types exist.
            var validation = SearchPipeProtocol.Validate(new StringReader(clientLines), writer, t => t == "Project");
            answer = writer.ToString().Trim();
            return validation;
        }

        [Fact]
        public void SearchSentByOasIsReadWithItsValidation()
        {
            var validation = Validate("Latest_released\nProject\n", out var answer);
            Assert.Equal("True", answer);

            // The first two flag lines are false and the next three true, followed by the search
            // text, the application type and an empty standard query line.
            var request = SearchPipeProtocol.ReadSearchRequest(new StringReader("False\nFalse\nTrue\nTrue\nTrue\nsome text\nWord\n\n"), validation);

            Assert.True(request.Contents && request.KeyAttribs && request.Defaults);
            Assert.False(request.Attribs || request.Objects);
            Assert.Equal("some text", request.Search);
            Assert.Equal("Word", request.ApplicationType);
            Assert.Equal("", request.StandardQuery);
            Assert.Equal("Latest_released", request.Validation.ReleaseLevel);
            Assert.Equal("Project", request.Validation.ObjectType);
        }

        [Fact]
        public void UnknownObjectTypeIsRefusedAndNoTypeIsAccepted()
        {
            // An unknown type is answered False and leaves ObjectType null.
            Assert.Null(Validate("Latest\nNoSuchType\n", out var refused).ObjectType);
            Assert.Equal("False", refused);

            // An empty type line is answered True and kept as an empty string, meaning no type.
            Assert.Equal("", Validate("Latest\n\n", out var accepted).ObjectType);
            Assert.Equal("True", accepted);
        }
    }
}
