/*
 * Inserts or updates custom document properties in a Word file through a hidden Word instance.
 * Each property is first set by name through late-bound COM calls; if that fails, it is added as a
 * string property. The document is saved under a temporary name in the same folder, Word is
 * closed, and that copy then replaces the original file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Word = Microsoft.Office.Interop.Word;

namespace Oas.Helpers
{
    internal class WordCustomPropertiesHandler : ICustomPropertiesHandler
    {
        public void InsertOrUpdate(string fileName, Dictionary<string, string> properties)
        {
            var wordApp = new Word.Application();
            Word.Document wordDoc = null;
            Object oMissing = Missing.Value;
            // Open takes the path by reference as an object, so the full path is kept boxed here
            // and cast back for File.Exists.
            object file = Path.GetFullPath(fileName);

            // A missing file is skipped silently, after the Word instance created above is quit.
            if (!File.Exists((string)file))
            {
                ((Word._Application)wordApp).Quit();
                return;
            }
            
            wordApp.Visible = false;
            // All fifteen optional by-ref parameters get Missing.Value, so Word uses its defaults
            // for them.
            wordDoc = wordApp.Documents.Open(ref file, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                ref oMissing, ref oMissing, ref oMissing, ref oMissing);

            foreach (var pr in properties)
                AddOrUpdate(wordDoc, pr.Key, pr.Value);

            // Only the temp file's name is reused, with the original extension: C:\docs\a.docx and
            // a temp file tmp12.tmp give C:\docs\tmp12.docx.
            string newFilename = Path.ChangeExtension(Path.GetTempFileName(), Path.GetExtension(fileName));
            string newPath = Path.GetDirectoryName(fileName) + "\\" + Path.GetFileName(newFilename);
            
            // The document is closed and Word quit before the file swap, since an open document
            // keeps the file in use.
            wordDoc.SaveAs(newPath);
            ((Word._Document)wordDoc).Close();
            ((Word._Application)wordApp).Quit();

            // File.Move fails when the destination exists, so the original is deleted first.
            File.Delete(fileName);
            File.Move(newPath, fileName);
        }
        /// <summary>
        /// Always returns true; a false from SetCustomProperty, meaning no existing property could
        /// be set, leads to an Add.
        /// </summary>
        private bool AddOrUpdate(Word.Document wordDoc, string strPropName, string strPropValue)
        {
            if (!SetCustomProperty(wordDoc, strPropName, strPropValue))
                AddCustomProperty(wordDoc, strPropName, strPropValue);

            return true;
        }
        /// <summary>
        /// CustomDocumentProperties comes back as a plain COM object, so its Item getter and the
        /// Value setter are reached by reflection. Item throws when no property has that name; any
        /// such exception returns false.
        /// </summary>
        private static bool SetCustomProperty(Word.Document WordDoc, string strPropName, string strPropValue)
        {
            object  oCustomProps;
            Type    oCustPropsType;

            oCustomProps = WordDoc.CustomDocumentProperties;
            oCustPropsType = oCustomProps.GetType();

            try
            {
                // Get the Item property by invoking
                // InvokeMember on the Properties object for
                // the document specifying the property name
                // as one of the parameters.
                object  oDocBuiltInProps;
                Type    oBuiltInPropsType;

                oDocBuiltInProps = oCustPropsType.InvokeMember(
                    "Item",
                    BindingFlags.GetProperty,
                    null,
                    oCustomProps,
                    new Object[] { strPropName });

                oBuiltInPropsType = oDocBuiltInProps.GetType();

                // Finally, set the value
                oBuiltInPropsType.InvokeMember(
                    "Value",
                    BindingFlags.SetProperty,
                    null,
                    oDocBuiltInProps,
                    new Object[] { strPropValue });
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        private void AddCustomProperty(Word.Document WordDoc, string strPropName, string strPropValue)
        {
            try
            {
                object oCustomProps;
                Type oCustPropsType;

                oCustomProps = WordDoc.CustomDocumentProperties;
                oCustPropsType = oCustomProps.GetType();

                // The order follows DocumentProperties.Add: name, LinkToContent set to false, a
                // string type, then the value.
                Object[] args = new Object[4];
                args[0] = strPropName;
                args[1] = false;
                args[2] = Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString;
                args[3] = strPropValue;

                oCustPropsType.InvokeMember("Add",
                    BindingFlags.InvokeMethod, null, oCustomProps, args);
            }
            catch (Exception)
            {
                ((Word._Application)WordDoc.Application).Quit();
            }
        }
    }
}
