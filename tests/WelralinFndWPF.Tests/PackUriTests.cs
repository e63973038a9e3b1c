/*
 * Checks that every WPF pack URI written in the solution's sources names a real resource of an
 * already built assembly. The test finds the solution root and maps each part's assembly name to
 * its directory. It then collects every "/Assembly;component/path" and StartupUri reference from
 * .cs and .xaml files. Each assembly's "<name>.g.resources" is opened from its Debug net48 output
 * and compared with the references. The test fails if the scan finds nothing, so a broken search
 * cannot pass by finding no references.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace WelralinFndWPF.Tests
{
    public class PackUriTests
    {
        // Every "/Assembly;component/path" the parts' code names, and every App.xaml StartupUri, is a resource
        // of the built assembly (themes, images, start pages), under the name WPF looks it up by.
        [Fact]
        public void Every_pack_uri_of_the_code_names_a_resource_of_its_assembly()
        {
            // Walks up from the test's output directory until it reaches the folder holding
            // Enterprise.sln.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Enterprise.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            // Each part's project directory by its assembly name.
            var parts = Directory.GetDirectories(root).Where(d => Directory.Exists(Path.Combine(d, "src"))).ToDictionary(d => Regex.Match(
                File.ReadAllText(Directory.GetFiles(d, "*.csproj")[0]), "<AssemblyName>(.+)</AssemblyName>").Groups[1].Value);
            // StartupUri values name no assembly, so they are charged to the part whose sources
            // hold them, p.Key. Distinct drops a reference that appears in several files.
            var wanted = parts.SelectMany(p => Directory.GetFiles(Path.Combine(p.Value, "src"), "*.*", SearchOption.AllDirectories)
                    .Where(f => f.EndsWith(".cs") || f.EndsWith(".xaml")).SelectMany(f =>
                    {
                        var text = File.ReadAllText(f);
                        return Regex.Matches(text, @"/([\w.]+);component/([\w/.]+\.\w+)").Cast<Match>()
                            .Select(m => (assembly: m.Groups[1].Value, path: m.Groups[2].Value))
                            .Concat(Regex.Matches(text, "StartupUri=\"([^\"]+)\"").Cast<Match>()
                                .Select(m => (assembly: p.Key, path: m.Groups[1].Value)));
                    }))
                .Distinct().ToList();
            Assert.NotEmpty(wanted);

            var missing = wanted.GroupBy(w => w.assembly).SelectMany(g =>
            {
                // Uses the .dll if it exists, else the .exe. First throws when neither has been
                // built, which fails the test.
                var file = new[] { ".dll", ".exe" }.Select(x => Path.Combine(parts[g.Key], "bin", "Debug", "net48", g.Key + x)).First(File.Exists);
                var names = new ArrayList();
                using (var reader = new ResourceReader(Assembly.LoadFile(file).GetManifestResourceStream(g.Key + ".g.resources")))
                    foreach (DictionaryEntry entry in reader) names.Add(entry.Key);
                // WPF stores compiled XAML as BAML under lower-case names. So
                // "Themes/Generic.xaml" is looked up as "themes/generic.baml", and
                // "Images/Logo.png" as "images/logo.png".
                return g.Select(w => Regex.Replace(w.path.ToLowerInvariant(), @"\.xaml$", ".baml"))
                    .Where(name => !names.Contains(name)).Select(name => g.Key + ";" + name);
            }).ToList();
            // Each entry reads "Assembly;name", so the failure message lists exactly which
            // resources are missing.
            Assert.Empty(missing);
        }
    }
}
