/*
 * Clears the values held for document fields in PowerPoint and removes the custom properties that
 * belong to one connected object. RefreshDocXmlProperties passes the global exclude list to the
 * shared property store's Empty and resets every shape named "WELRALIN" whose field name is not
 * excluded. DeleteCustomPropertiesByLuName deletes the object's GUID property and its prefixed
 * properties from the document, then calls Empty with every other known name excluded. Both
 * methods log any exception and swallow it. POINT converts implicitly to and from
 * System.Drawing.Point.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using System.Text;
using Welralin.Microsoft;
using appPowerPoint = Microsoft.Office.Interop.PowerPoint;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;

namespace JaltaRix.ApplicationAPI
{
    public partial class PowerPointApi : WelralinBaseApi, IApplicationApi
    {
        
        /// <summary>
        /// Two-int point; the implicit operators copy X and Y across in either direction, so it can
        /// be used wherever a System.Drawing.Point is expected.
        /// </summary>
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }

            public static implicit operator System.Drawing.Point(POINT p)
            {
                return new System.Drawing.Point(p.X, p.Y);
            }

            public static implicit operator POINT(System.Drawing.Point p)
            {
                return new POINT(p.X, p.Y);
            }
        }

        public void RefreshDocXmlProperties()
        {
            try
            {
                var docActive = _appPowerPoint.ActivePresentation;
                var excludeList = Globals.PropertiesExcludeList;

                var _ = (DocumentProperties)docActive.CustomDocumentProperties;

                // Get the DocProp class and empty it
                Globals.AGlobal._docProp.Empty(excludeList);

                // iterate the slides
                foreach (appPowerPoint.Slide slide in _appPowerPoint.ActivePresentation.Slides)
                {
                    foreach (appPowerPoint.Shape shape in slide.Shapes)
                    {
                        // Only shapes named exactly "WELRALIN" are touched. The exclude list is one
                        // string searched case-insensitively, so a field whose name occurs
                        // anywhere in it, even inside a longer name, is skipped.
                        if (shape.Name == "WELRALIN" && excludeList.IndexOf(shape.Tags["WelralinName"], StringComparison.InvariantCultureIgnoreCase) < 0)
                        {
                            // remove the value tag
                            shape.Tags.Delete("WelralinValue");

                            // add a new value tag
                            shape.Tags.Add("WelralinValue", String.Empty);

                            // With field codes shown, the shape displays its field name; otherwise
                            // it shows the value tag that was just reset, so its text becomes
                            // empty.
                            shape.TextFrame.TextRange.Text = _showFieldCodes ? shape.Tags["WelralinName"] : shape.Tags["WelralinValue"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure on one shape ends the loop, so later shapes keep their old text.
                WelralinDebug.Instance.WriteLine($"Ignoring possible exception: {ex.Message}", WELRALINTraceStatus.Style);
            }
        }

        /// <summary>
        /// PowerPoint supplies the active presentation's properties to the shared static deletion.
        /// </summary>
        public void DeleteCustomPropertiesByLuName(string connectedObjectName) =>
            DeleteCustomPropertiesByLuName(connectedObjectName, _appPowerPoint.ActivePresentation.CustomDocumentProperties);

        /// <summary>Word and Excel hand in their document's custom properties to the same deletion.</summary>
        internal static void DeleteCustomPropertiesByLuName(string connectedObjectName, object customDocumentProperties)
        {
            // A null or empty name returns at once and leaves both the document and the property
            // store unchanged.
            if (String.IsNullOrEmpty(connectedObjectName)) return;

            try
            {
                // Seeding with the current exclude list keeps names that were already excluded
                // protected when Empty runs.
                var excludeList = new StringBuilder(Globals.AGlobal._docProp.ExcludeList);
                var docProp = (DocumentProperties)customDocumentProperties;
                // The document property collection is indexed from 1, so the loop runs from 1 to
                // Count inclusive.
                for (var iProp = 1; iProp <= docProp.Count; iProp++)
                {
                    // Only the first property with this name is deleted; the break ends the
                    // search.
                    if (docProp[iProp]?.Name != $"{connectedObjectName}_XML_GUID") continue;
                    docProp[iProp].Delete();
                    break;
                }

                var linkGuidPrefix = $"Custom_{connectedObjectName}";
                var customChkbxGuidPrefix = $"DocConn_{connectedObjectName}";

                // delete the properties of the connected object, exclude all others
                for (var iExcl = 0; iExcl < Globals.AGlobal._docProp.PropertyCollection.Count; iExcl++)
                {
                    var adoProp = (WelralinDocProperty)Globals.AGlobal._docProp.PropertyCollection[iExcl];
                    // A name matches when it equals either prefix or starts with it followed by an underscore.
                    if (adoProp.Name == customChkbxGuidPrefix || adoProp.Name.StartsWith($"{customChkbxGuidPrefix}_", StringComparison.Ordinal) || adoProp.Name == linkGuidPrefix || adoProp.Name.StartsWith($"{linkGuidPrefix}_", StringComparison.Ordinal))
                    {
                        docProp[adoProp.Name]?.Delete();
                    }
                    else
                    {
                        // A non-matching name is added to the exclude list, so the Empty call at
                        // the end is given every name except this object's.
                        excludeList.Append($",{adoProp.Name}");
                    }
                }

                Globals.AGlobal._docProp.Empty(excludeList.ToString());
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so properties deleted before the failure stay
                // deleted and the store is not emptied.
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }
    }
}
