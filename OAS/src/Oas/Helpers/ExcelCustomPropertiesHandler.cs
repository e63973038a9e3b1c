/*
 * Writes custom document properties into an Excel workbook by running a hidden Excel instance
 * through COM. The workbook is opened, each property is set through the WelralinDocument wrapper,
 * and every open workbook is saved. Cleanup sits in a finally block, so workbooks are closed and
 * Excel is quit even when opening or setting fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Welralin.Fnd.Office;
using Microsoft.Office.Interop.Excel;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace Oas.Helpers
{
    class ExcelCustomPropertiesHandler : ICustomPropertiesHandler
    {
        public void InsertOrUpdate(string fileName, Dictionary<string, string> properties)
        {
            // open excel in memory
            var officeApp = new Application();
            var excelDoc = new WelralinDocument(officeApp);
            officeApp.Visible = false;

            // If Open throws, nothing is saved, but the finally block below still closes whatever
            // workbooks exist and quits the instance.
            try
            {
                // open doc
                object doc = officeApp.Workbooks.Open(fileName);

                // add custom info
                foreach (var pr in properties)
                    excelDoc.SetCustomProperty(ref doc, pr.Key, pr.Value);

                // save changes
                foreach (Workbook doc1 in officeApp.Workbooks)
                    doc1.Save();
            }
            finally
            {
                // close doc
                foreach (Workbook doc in officeApp.Workbooks)
                    ((_Workbook)doc).Close();

                // quit excel in memory
                officeApp.Quit();

                // kill any excel process in background
                foreach (var process in Process.GetProcessesByName("Excel"))
                {
                    if (!string.IsNullOrEmpty(process.ProcessName))
                        try
                        {
                            process.Kill();
                        }
                        catch {/* ignored */
                        }
                }
            }
        }
    }
}
