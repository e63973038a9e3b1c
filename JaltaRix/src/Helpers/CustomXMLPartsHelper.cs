namespace JaltaRix.Helpers
{
    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Linq;
    using ApplicationAPI;
    using WelralinSwitchCulture = Welralin.Fnd.Base.WelralinSwitchCulture;
    using Welralin.Fnd.Base;
    using System.Xml;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Word;

    /// <summary>
    /// A name is turned into a part Id through a document property that the api keeps. The part is
    /// then found by that Id among the CustomXMLParts of the current workbook or document.
    /// </summary>
    public static class CustomXMLPartsHelper
    {
        /// <summary>
        /// Store a xml string inside a custom xml part in the current document (word or excel)
        /// </summary>
        /// <param name="api"></param>
        /// <param name="name">Name of the xml part. This is a named reference which can be used to retrieve it later</param>
        /// <param name="content">The content of the XML which is to be saved. This must be a valid xml file.</param>
        public static bool Store(this IApplicationApi api, string name, string content)
        {
            using (new WelralinSwitchCulture())
            {
                // The branch is chosen from Globals.Instance.ApplicationApi, not from the api
                // argument. The argument is cast to the same kind, so the two must agree.
                if (Globals.Instance.ApplicationApi is ExcelApi)
                {
                    var doc = (Workbook)api.CurrentDocument();
                    try
                    {
                        // Add throws on content that is not well-formed XML. That failure is only
                        // logged, and the method returns false.
                        var part = doc.CustomXMLParts.Add(content, Type.Missing);

                        // If no property has been stored for this name, no part matches and
                        // nothing is deleted after the add.
                        string guid = ((ExcelApi)api).GetCustomXmlPartProperty(name);

                        var existing =
                            doc.CustomXMLParts.Cast<CustomXMLPart>().SingleOrDefault(p => p.Id == guid);
                        if (existing != null)
                            existing.Delete();

                        ((ExcelApi)api).SetCustomXmlPartProperty(name, part.Id);
                        doc = null;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message);
                    }
                }
                else if (Globals.Instance.ApplicationApi is WordApi)
                {
                    var doc = (Document)api.CurrentDocument();
                    try
                    {
                        var part = doc.CustomXMLParts.Add(content, Type.Missing);

                        string guid = ((WordApi)api).GetCustomXmlPartProperty(name);

                        var existing =
                            doc.CustomXMLParts.Cast<CustomXMLPart>().SingleOrDefault(p => p.Id == guid);
                        if (existing != null)
                            existing.Delete();

                        ((WordApi)api).SetCustomXmlPartProperty(name, part.Id);
                        doc = null;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message);
                    }
                }
                else
                {
                    // Any other host type throws instead of returning false.
                    throw new NotImplementedException(
                        "This method is not implemented for this implementation of the IApplicationApi interface.");
                }
            }

            return false;
        }

        /// <summary>
        /// Retrieve the xml document from the custom xml part inside the current document (word or excel) based on the name
        /// </summary>
        /// <param name="api"></param>
        /// <param name="name">Name of the xml part to retrieve the content for</param>
        /// <returns>An XmlDocument. Note that if there is no xml part with the specified name then it will return an empty xml document.</returns>
        public static System.Xml.XmlDocument Retrieve(this IApplicationApi api, string name)
        {
            // When the part is missing or reading it fails, this document is returned empty, with
            // no DocumentElement.
            var part = new System.Xml.XmlDocument();
            using (new WelralinSwitchCulture())
            {
                if (Globals.Instance.ApplicationApi is ExcelApi)
                {
                    var doc = (Workbook)api.CurrentDocument();
                    try
                    {
                        string guid = ((ExcelApi)api).GetCustomXmlPartProperty(name);

                        var existing =
                            doc.CustomXMLParts.Cast<CustomXMLPart>().SingleOrDefault(p => p.Id == guid);
                        // The XmlDocument is a copy. Later changes to the part are not reflected,
                        // and edits to the copy are not written back until Store is called.
                        if (existing != null)
                            part.LoadXml(existing.XML);
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message);
                    }
                    doc = null;
                }
                else if (Globals.Instance.ApplicationApi is WordApi)
                {
                    var doc = (Document)api.CurrentDocument();
                    try
                    {
                        string guid = ((WordApi)api).GetCustomXmlPartProperty(name);

                        var existing =
                            doc.CustomXMLParts.Cast<CustomXMLPart>().SingleOrDefault(p => p.Id == guid);
                        if (existing != null)
                            part.LoadXml(existing.XML);
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message);
                    }
                    doc = null;
                }
                else
                {
                    throw new NotImplementedException("This method is not implemented for this implementation of the IApplicationApi interface.");
                }
            }
            return part;
        }

        /// <summary>
        /// Checks to see if the custom xml part with the given name exists in the current document (word or excel)
        /// </summary>
        /// <param name="api"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool Exists(this IApplicationApi api, string name)
        {
            // A lookup failure, such as a missing property or duplicate Ids, is logged and
            // reported as false.
            using (new WelralinSwitchCulture())
            {
                if (Globals.Instance.ApplicationApi is ExcelApi)
                {
                    var doc = (Workbook)api.CurrentDocument();
                    try
                    {
                        string guid = ((ExcelApi)api).GetCustomXmlPartProperty(name);
                        var existing =
                            doc.CustomXMLParts.Cast<CustomXMLPart>().SingleOrDefault(p => p.Id == guid);

                        if (existing != null)
                        {
                            doc = null;
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message);
                    }
                    doc = null;
                }
                else if (Globals.Instance.ApplicationApi is WordApi)
                {
                    var doc = (Document)api.CurrentDocument();
                    try
                    {
                        string guid = ((WordApi)api).GetCustomXmlPartProperty(name);
                        var existing =
                            doc.CustomXMLParts.Cast<CustomXMLPart>().SingleOrDefault(p => p.Id == guid);

                        if (existing != null)
                        {
                            doc = null;
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message);
                    }
                    doc = null;
                }
                else
                {
                    throw new NotImplementedException("This method is not implemented for this implementation of the IApplicationApi interface.");
                }
            }

            return false;
        }

        /// <summary>
        /// Get the instance of the custom part with the given name. Useful for reference an xml part later since this reference will not go out of sync (not like the XmlDocument which requires a save to be up to date.)
        /// </summary>
        /// <param name="api"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static CustomXMLPart GetCustomPartInstance(this IApplicationApi api, string name)
        {
            // Only Excel workbooks are searched. Any other host type, and any lookup failure,
            // returns null.
            using (new WelralinSwitchCulture())
            {
                if (Globals.Instance.ApplicationApi is ExcelApi)
                {
                    var doc = (Workbook) api.CurrentDocument();
                    try
                    {
                        string guid = ((ExcelApi)api).GetCustomXmlPartProperty(name);
                        // The returned part is the live part, so its XML stays in step with the
                        // workbook.
                        return doc.CustomXMLParts.Cast<CustomXMLPart>().SingleOrDefault(p => p.Id == guid);
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message);
                    }
                }
                return null;
            }
        }
    }
}
