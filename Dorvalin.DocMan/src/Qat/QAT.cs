/*
 * Merges the add-in's quick access toolbar buttons into the host Office application's per-user
 * toolbar file, at most once per Windows user. Each host has a subclass whose type name, minus the
 * trailing "Qat", names the host and keys a list of per-user flags in the registry under "Ribbon".
 * Inject reads those flags. When the current user's flag is not set, it loads the add-in's
 * embedded XML and the existing toolbar file if there is one, merges the first into the second and
 * writes the result back. The file name and extension depend on the major version of the running
 * process, and Outlook has three toolbar files where the other hosts have one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using System.Linq;


namespace Dorvalin.DocMan.Qat
{
    /// <summary>
    /// The four subclasses add nothing; only their type names differ, which Inject and the registry
    /// value name both rely on.
    /// </summary>
    public class ExcelQat : BaseQat
    {
        public ExcelQat(IApplicationApi app) : base(app) { }
    }
    public class OutlookQat : BaseQat
    {
        public OutlookQat(IApplicationApi app) : base(app) { }
    }
    public class PowerPointQat : BaseQat
    {
        public PowerPointQat(IApplicationApi app) : base(app) { }
    }
    
    public class WordQat : BaseQat
    {
        public WordQat(IApplicationApi app) : base(app) { }
    }

    public abstract class BaseQat : IQat
    {
        private readonly IApplicationApi _app;
        protected BaseQat(IApplicationApi app)
        {
            _app = app;
        }

        public void Inject()
        {
            var injections = LoadInjections();
            string userName = Environment.UserName;
            // A missing user entry and an entry stored as False both count as not yet done.
            bool done = injections.ContainsKey(userName) && injections[userName];
            if (!done)
            {
                // Strips the three-letter suffix from the runtime type name, so WordQat gives
                // "Word" and OutlookQat gives "Outlook"; the test below ignores case.
                string officeapp = GetType().Name.Substring(0, GetType().Name.Length - "Qat".Length);
                if (officeapp.ToLower() == "outlook")
                {
                    var outlookMailItemXDocOur = OurQat("olkmailitem");
                    // With no existing file, the embedded document itself is used, and the
                    // reference check skips merging it into itself.
                    var outlookMailItemXDoc = TheirQat("olkmailitem") ?? outlookMailItemXDocOur;
                    if (!ReferenceEquals(outlookMailItemXDoc, outlookMailItemXDocOur))
                        Merge(outlookMailItemXDoc, outlookMailItemXDocOur);

                    // Nothing is written when FQat returns null, which happens for versions other
                    // than 12, 14 and 15.
                    var fileInfoMailItem = FQat("olkmailitem");
                    if (fileInfoMailItem != null)
                        outlookMailItemXDoc.Save(fileInfoMailItem.FullName);

                    var outlookMailReadXDocOur = OurQat("olkmailread");
                    var outlookMailReadXDoc = TheirQat("olkmailread") ?? outlookMailReadXDocOur;
                    if (!ReferenceEquals(outlookMailReadXDoc, outlookMailReadXDocOur))
                        Merge(outlookMailReadXDoc, outlookMailReadXDocOur);

                    var fileInfoMailRead = FQat("olkmailread");
                    if (fileInfoMailRead != null)
                        outlookMailReadXDoc.Save(fileInfoMailRead.FullName);

                    var outlookExplorerXDocOur = OurQat("olkexplorer");
                    var outlookExplorerXDoc = TheirQat("olkexplorer") ?? outlookExplorerXDocOur;
                    if (!ReferenceEquals(outlookExplorerXDoc, outlookExplorerXDocOur))
                        Merge(outlookExplorerXDoc, outlookExplorerXDocOur);

                    var fileInfoExplorer = FQat("olkexplorer");
                    if (fileInfoExplorer != null)
                        outlookExplorerXDoc.Save(fileInfoExplorer.FullName);
                }
                else
                {
                    // Every non-Outlook host takes the same embedded resource "Qat", while the
                    // target file is named after the host, e.g. Excel.officeUI under version 14.
                    var xDocOur = OurQat("Qat");
                    var xDoc = TheirQat(officeapp) ?? xDocOur;
                    if (!ReferenceEquals(xDoc, xDocOur))
                        Merge(xDoc, xDocOur);

                    var fileInfo = FQat(officeapp);
                    if (fileInfo != null)
                        xDoc.Save(fileInfo.FullName);
                }


                // The flag is set even when no file was saved because FQat returned null.
                injections[userName] = true;
            }
            // Runs on every call, so the registry value is rewritten even when nothing was
            // injected.
            SaveInjections(injections);
        }
        /// <summary>
        /// Builds the path of the host's toolbar file under the local application data Office
        /// folder.
        /// </summary>
        private static FileInfo FQat(string qatname)
        {
            var cui2010qat = Path.Combine(
              Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
              @"Microsoft\Office");
            if (cui2010qat.EndsWith(@"\")) cui2010qat += @"\";
            
            var ver = Process.GetCurrentProcess().MainModule?.FileVersionInfo;
            // Version 12 example: qatname "Word" gives "Word.qat"; versions 14 and 15 give
            // "Word.officeUI".
            if (ver.FileMajorPart == 12)
            {
                var qat = string.Format("{0}.qat", qatname);
                return new FileInfo(Path.Combine(cui2010qat, qat));
            }
            if (ver.FileMajorPart == 14 || ver.FileMajorPart == 15)
            {
                var officeUi = string.Format("{0}.officeUI", qatname);
                return new FileInfo(Path.Combine(cui2010qat, officeUi));
            }
            return null;
        }
        private static XDocument OurQat(string resname)
        {
            // Falls back to 12 when the main module is unavailable, which keeps the 2006 namespace
            // below.
            int ver = Process.GetCurrentProcess().MainModule?.FileVersionInfo.FileMajorPart ?? 12;
            XDocument rQat = new Func<XDocument>(() =>
            {
                // Reads the embedded resource "Dorvalin.DocMan.GUI.<resname>.xml".
                using (var stream = MethodBase.GetCurrentMethod().DeclaringType.Assembly.GetManifestResourceStream(
                    string.Format("Dorvalin.DocMan.GUI.{0}.xml", resname)))
                {
                    if (stream == null)
                        WelralinDebug.Instance.WriteLine("rQat is NULL", WELRALINTraceStatus.Fail);
                    var xml = new StreamReader(stream).ReadToEnd();
                    // For version 14 and later the custom UI namespace is rewritten from 2006 to
                    // 2009 before parsing; element names include their namespace, and Merge
                    // compares them by name.
                    return XDocument.Parse(ver < 14 ? xml : xml.Replace(
                        "http://schemas.microsoft.com/office/2006/01/customui",
                        "http://schemas.microsoft.com/office/2009/07/customui"));
                }
            }).Invoke();
            return rQat;
        }
        private static XDocument TheirQat(string qatname)
        {
            FileInfo fi = FQat(qatname);
            XDocument tQat = new Func<XDocument>(() =>
                                 {
                                     // A missing path or file yields null, which Inject replaces
                                     // with the embedded document.
                                     if (fi == null || !fi.Exists)
                                         return null;
                                     return XDocument.Load(fi.FullName);
                                 }).Invoke();
            return tQat;
        }


        /// <summary>
        /// Parses the registry value, a comma-separated list such as "u1=True, u2=False", into
        /// per-user flags.
        /// </summary>
        private Dictionary<string, bool> LoadInjections()
        {
            var name = string.Format("{0}Injected", GetType().Name);
            var serialized = WelralinRegistry.ReadCurrentUser("Ribbon", name);
            var dic = new Dictionary<string, bool>();
            // Entries are trimmed and blank ones dropped, so stray spaces and trailing commas are
            // tolerated.
            var pairs = serialized.Split(new[] { ',' }).Select(sInjection => sInjection.Trim()).Where(sInjection => !string.IsNullOrEmpty(sInjection));
            foreach (var pair in pairs)
            {
                // The lazy key group stops at the first '=', so "a=b=True" gives key "a" and value
                // "b=True", which then fails to parse.
                Match injectMatch = Regex.Match(pair, @"^(?<key>.*?)=(?<value>.*)$");
                if (injectMatch.Success)
                {
                    var key = injectMatch.Result("${key}");
                    bool value;
                    // Entries whose value is not a boolean are skipped; a key appearing twice
                    // makes Add throw.
                    if (bool.TryParse(injectMatch.Result("${value}"), out value))
                        dic.Add(key, value);
                }
            }
            return dic;
        }
        private void SaveInjections(Dictionary<string, bool> injections)
        {
            string name = string.Format("{0}Injected", GetType().Name);
            // Writes pairs as "Key=Value" joined by ", ", with booleans as True or False, which
            // LoadInjections reads back; a null dictionary writes an empty string.
            var serialized = string.Join(", ", (injections ?? new Dictionary<string, bool>()).Select(kvp => string.Format("{0}={1}", kvp.Key, kvp.Value)).ToArray());
            WelralinRegistry.WriteCurrentUser("Ribbon", name, serialized);
        }
        private static void Merge(XDocument @base, XDocument diff)
        {
            Merge(@base.Root, diff.Root);
        }
        /// <summary>
        /// Copies diff into base. Attributes are added or overwritten. A child element is added
        /// when base has no element of that name, merged when base and diff each have exactly one,
        /// and otherwise added when none in base is textually identical. Repeated runs therefore
        /// add no duplicates.
        /// </summary>
        private static void Merge(XElement @base, XElement diff)
        {
            // With either root missing, the failure is traced and nothing is merged.
            if (@base == null || diff == null)
            {
                WelralinDebug.Instance.WriteLine("@base == null || diff == null", WELRALINTraceStatus.Fail);
                return;
            }

            // A name mismatch is only traced; the attributes and children are still merged.
            if (@base.Name != diff.Name)
            {
                WelralinDebug.Instance.WriteLine("@base.Name != diff.Name", WELRALINTraceStatus.Fail);
            }
            foreach (var diffAttribute in diff.Attributes())
            {
                XAttribute baseAttribute = @base.Attribute(diffAttribute.Name);
                if (baseAttribute == null)
                {
                    @base.Add(diffAttribute);
                }
                else
                {
                    // Existing attributes take diff's value, so the add-in's settings win on
                    // conflicts.
                    baseAttribute.Value = diffAttribute.Value;
                }
            }
            foreach (var diffElement in diff.Elements())
            {
                var diffName = diffElement.Name; 
                var safe = @base.Elements().Where(el => el.Name == diffName).ToArray();
                if (safe.Length == 0)
                {
                    @base.Add(diffElement);
                }
                else if (safe.Length == 1 && diff.Elements(diffName).Count() == 1)
                {
                    Merge(safe[0], diffElement);
                }
                else
                {
                    // Worked case: base holds <button id="a"/> and <button id="b"/>, diff holds
                    // <button id="a"/>; two same-named children in base means no recursion, the
                    // serialized text matches the first, and nothing is added, whereas id="c"
                    // would be appended.
                    var diffSerialized = diffElement.ToString();
                    var match = safe.Where(el => el.ToString() == diffSerialized).FirstOrDefault();
                    if (match == null)
                    {
                        @base.Add(diffElement);
                    }
                }
            }
        }
    }
    }

namespace Dorvalin.DocMan.Qat
{
    /// <summary>Merges the add-in's buttons into the host's quick access toolbar.</summary>
    public interface IQat
    {
        void Inject();
    }
}
