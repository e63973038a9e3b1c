/*
 * Checks how command-line arguments become a parameter dictionary. ArgsFromCustomUrl turns an
 * oasexe: link into arguments and sets its ref flag, and that flag is handed on to
 * ParseParameters, which splits the arguments into key/value pairs. The last test checks how the
 * SEARCH_DOC command maps status and release codes to query values.
 */
using System.Collections.Generic;
using System.Linq;
using Oas.Commands;
using Oas.Helpers;
using Xunit;

namespace OAS.Tests
{
    public class ArgumentsTests
    {
        [Fact]
        public void An_oasexe_link_gives_the_parameters_of_its_command()
        {
            bool fromLink = false;
            // The link's query is percent-decoded, so SEARCH arrives as big pump without the
            // quotes, and an empty value such as OBJ_TYPE= still yields its key with an empty
            // string.
            var args = ArgumentsService.ArgsFromCustomUrl(new[] { "oasexe:CMD=SEARCH_DOC&SEARCH=%22big%20pump%22&OBJ_TYPE=&RLS_LVL=LATEST" }, ref fromLink);

            var parameters = ArgumentsService.ParseParameters(args, fromLink);

            Assert.True(fromLink);
            Assert.Equal("SEARCH_DOC", parameters["CMD"]);
            Assert.Equal("big pump", parameters["SEARCH"]);
            Assert.Equal("", parameters["OBJ_TYPE"]);
            Assert.Equal("LATEST", parameters["RLS_LVL"]);
        }

        [Fact]
        public void Plain_arguments_are_no_link_and_a_repeated_key_is_refused()
        {
            bool fromLink = false;
            var args = new[] { "CMD=CREATE_DOC", "DOC_CLASS=A", "DOC_CLASS=B" };

            // Assert.Same checks reference identity: arguments without the oasexe: prefix come
            // back as the same array, not a copy.
            Assert.Same(args, ArgumentsService.ArgsFromCustomUrl(args, ref fromLink));
            Assert.False(fromLink);
            // ParseParameters gets true even though the arguments are plain, and DOC_CLASS appears
            // twice; the repeated key raises ArgumentException.
            Assert.Throws<System.ArgumentException>(() => ArgumentsService.ParseParameters(args, true));
        }

        [Fact]
        public void SEARCH_DOC_codes_become_the_conditions_the_search_runs_and_unknown_ones_give_none()
        {
            // The two mapping methods are private, so JobTests.Call reaches them by reflection.
            // The command gets empty parameters and a null data access because only the mappings
            // run.
            var command = new SearchForDocsCommand(new Dictionary<string, string>(), null, new string[0]);

            // The status match ignores case (checkout gives CheckedOut), and LATEST is not a
            // status, so it maps to an empty string.
            Assert.Equal(new[] { "CheckedOut", "Preliminary", "Approval", "Distributed", "Released", "" },
                new[] { "checkout", "PRELIM", "APPROVE", "DISTR", "RELEASED", "LATEST" }.Select(c => JobTests.Call(command, "GetStrandardQuery", c)));
            // Release levels ignore case too, but an unknown code such as ALL gets null here,
            // where the status mapping above gives an empty string.
            Assert.Equal(new[] { "Latest", "Latest_released", null }, new[] { "latest", "LATEST_RELEASED", "ALL" }.Select(c => JobTests.Call(command, "GetReleaseLevelValue", c)));
        }
    }
}
