using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Interop;
using Oas.Helpers;
using Xunit;

namespace OAS.Tests
{
    public class CustomPropertiesTests
    {
        [Fact]
        public void A_template_copy_gets_its_CP_properties_written_and_updated_in_Word()
        {
            string file = Path.Combine(Path.GetTempPath(), "oas-template-" + Path.GetRandomFileName() + ".docx");
            File.WriteAllText(file, "template");
            try
            {
                new CustomPropertiesService().UpdateOrInsertProperties(file, new Dictionary<string, string> { { "Project", "P1" }, { "PROJECT", "P2" } });

                Assert.Contains("DocumentProperties.Add Project=P1", StandIn.Log);
                Assert.Contains("DocumentProperty.Value Project=P2", StandIn.Log);
                Assert.Equal("template", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
