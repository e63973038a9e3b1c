/*
 * Extension helpers over Word's interop Document for saving, probing PDF export, printing to a
 * chosen printer and undoing several steps. The interop methods take ref Object arguments, so
 * values are boxed into locals, and Type.Missing is passed for every parameter left at Word's
 * default.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Word;
using Welralin.Fnd.Base;
using System.Windows;
using static JaltaRix.Helpers.Assertions.AssertionHelper;
using static System.Type;
using static WelralinFndWPF.Controls.WelralinDialog;
using System.Runtime.InteropServices;

namespace JaltaRix.Helpers.Word
{
	public static class WordHelper
	{
		public static void EnsureSaved(this Document doc)
		{
			doc.Save();
		}

		public static Boolean CanBeSavedToPDF(this Document doc)
		{
			// GetTempFileName creates an empty file for the export to overwrite. The finally block
			// deletes it whether the export succeeds, fails or rethrows.
			var tempfile = Path.GetTempFileName();
			try
			{
				Object missing = Missing;
				try
				{
					doc.ExportAsFixedFormat(
						tempfile
					  , WdExportFormat.wdExportFormatPDF
					  , false
					  , WdExportOptimizeFor.wdExportOptimizeForOnScreen
					  , WdExportRange.wdExportAllDocument
					  , 0, 0
					  , WdExportItem.wdExportDocumentContent
					  , false, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks
					  , true
					  , true
					  , false,
						ref missing
					);
				}
				catch (COMException comerr)
				{
					// Only this error code, together with a help link ending in that topic, counts
					// as the PDF export feature being absent. In that case the user is told and
					// false is returned. Any other COM error is rethrown.
					if (comerr.ErrorCode == unchecked((Int32)0x80004005))
					{
						if ((comerr.HelpLink ?? String.Empty).EndsWith(@"WDMAIN11.CHM#25726"))
						{
							OfficeDialog.ShowMessage("Cannot initiate mail merge. Export as PDF feature is not installed."
								, owner: null
								, MessageBoxButton.OK
								, additionalText: null
								, details: null
								, icon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Information);
							return false;
						}
					}
					throw;
				}

				return true;
			}
			finally
			{
				SafetyTools.SafeDo(() => File.Delete(tempfile));
			}
		}

		public static void SaveAs(this Document doc, String fileName)
		{
			// A null name is passed on as null, and the FileInfo overload's AssertNotNull rejects
			// it.
			WordHelper.SaveAs(doc,
				fileName == null ? null : new FileInfo(fileName)
			);
		}

		public static void SaveAs(this Document doc, FileInfo file)
		{
			Object missing = Missing;
			// FullName resolves a relative name against the current directory.
			Object targetFile = AssertNotNull(file).FullName;
			doc.SaveAs(
				ref targetFile,
				ref missing
			, ref missing, ref missing, ref missing
			, ref missing, ref missing, ref missing
			, ref missing, ref missing, ref missing
			, ref missing, ref missing, ref missing
			, ref missing, ref missing
			);
		}

		public static void PrintOutDocument(this Document doc, String printer)
		{
			var app = doc.Application;
			// ActivePrinter is set on the application object, so the previous value is saved here
			// and restored in finally.
			var prevPrinter = app.ActivePrinter;
			try
			{
				WelralinDebug.Instance.WriteLine(String.Format("Selected printer is: {0}", printer), WELRALINTraceStatus.INFO);
				try
				{
					// A printer that cannot be selected is only logged. Printing still goes ahead
					// on whichever printer is active, which the next line logs.
					app.ActivePrinter = printer;
				}
				catch (Exception ex)
				{
					WelralinDebug.Instance.WriteLine($"{ex}", WELRALINTraceStatus.WARNING);
				}
				WelralinDebug.Instance.WriteLine($"Active printer is: {app.ActivePrinter}", WELRALINTraceStatus.INFO);
				// Background is true, so PrintOut may return while Word is still printing.
				Object background = true;
				Object append = false;
				Object missing = Type.Missing;
				doc.PrintOut(
					ref background
					, ref append
					, ref missing, ref missing
					, ref missing, ref missing
					, ref missing, ref missing
					, ref missing, ref missing
					, ref missing, ref missing
					, ref missing, ref missing
					, ref missing, ref missing
					, ref missing, ref missing
				);
			}
			catch (Exception ex)
			{
				// Print failures are logged here and not rethrown.
				WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.WARNING);
			}
			finally
			{
				app.ActivePrinter = prevPrinter;
			}
		}

		public static void Undo(this Document doc, Int32 times)
		{
			// Word's Undo takes the step count as a ref Object.
			Object trez = times;
			doc.Undo(ref trez);
		}
	}
}
