/*
 * Writes custom document properties into Word or Excel files, picking the handler from the file
 * extension. Nothing happens for an empty file name, an empty property set or an extension that
 * matches neither list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Oas.Helpers
{
    class CustomPropertiesService
    {
        public void UpdateOrInsertProperties(string fileName, Dictionary<string, string> customProperties)
        {
            if (string.IsNullOrEmpty(fileName)) return;
            if (customProperties == null || customProperties.Count == 0) return;

            ICustomPropertiesHandler customPropertiesHandler = null;
            // The extension without its dot is upper-cased and looked up as a substring of each
            // list; ".docx" gives "DOCX" and selects the Word handler.
            var extension = Path.GetExtension(fileName).Substring(1);
            if ("DOC, DOCX, DOCM, DOTX".Contains(extension.ToUpper()))
            {
                customPropertiesHandler = new WordCustomPropertiesHandler();
            }
            else if ("XLXS, XLS, XLSM, XLSX, XLSB".Contains(extension.ToUpper()))
            {
                customPropertiesHandler = new ExcelCustomPropertiesHandler();
            }

            customPropertiesHandler?.InsertOrUpdate(fileName, customProperties);
        }
    }
}
