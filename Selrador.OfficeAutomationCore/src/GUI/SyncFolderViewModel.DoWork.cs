/*
 * Background worker body. It queries the latest revision of each e-mail document referenced by
 * ObjectName, downloads each file to a temp folder, and moves it into the Outlook folder
 * FolderName. While it runs, sync and count are disabled, progress is shown and the button becomes
 * Cancel. At the end all of these are restored whether the run finished or was cancelled.
 * Cancellation is checked before each document.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Selrador.OfficeAutomationCore.GUI
{
	internal partial class SyncFolderViewModel
	{
		/// <summary>
		/// The sync: the latest revisions of the e-mail documents connected to the object since DatePicked (class and
		/// format as in CountMail, at most LimitNumber) are downloaded and put into the Outlook folder FolderName.
		/// </summary>
		private void DoWork(object sender, DoWorkEventArgs e)
		{
			// These flags are strings, "True" or "False", not booleans.
			SyncAllowed = CountAllowed = "False";
			ProgressVisible = "Visible";
			BtnStatus = btnCancel;
			ErrorText = string.Empty;

			string owner = JaltaRix.Globals.AGlobal._gConnection.AppOwner;
			var db = JaltaRix.Globals.AGlobal._gDbAccess;
			db.Parameters.Clear();
			db.Parameters.Add(new DBSQLParameter("KEY_REF", ObjectName));
			db.Parameters.Add(new DBSQLParameter("DT_CRE", DatePicked));
			// The owner schema is joined into the text; the object key and date are bound as
			// parameters.
			string sql = "SELECT DISTINCT docissue.DOC_CLASS, docissue.DOC_NO, docissue.DOC_SHEET, docissue.DOC_REV FROM " + owner + ".DOC_REFERENCE_OBJECT objectref " +
						 "JOIN " + owner + ".DOC_ISSUE_REFERENCE docissue ON objectref.DOC_NO = docissue.DOC_NO " +
						 "WHERE objectref.KEY_REF = :KEY_REF AND (docissue.FILE_TYPE = 'EMAIL' OR docissue.FILE_TYPE = 'OUTLOOK') " +
						 "AND docissue.REV_NO = (SELECT MAX(REV_NO) FROM " + owner + ".Doc_Issue docissue2 WHERE docissue2.Doc_Class = docissue.Doc_Class AND docissue2.Doc_No = docissue.Doc_No AND docissue2.Doc_Sheet = docissue.Doc_Sheet) " +
						 "AND DT_CRE >= :DT_CRE";
			// Class and format filters apply only when IgnoreCandF is false. An empty DocFormat
			// becomes a single space, matching nvl(FORMAT_SIZE, ' '), so documents without a
			// format match it.
			if (!IgnoreCandF)
			{
				db.Parameters.Add(new DBSQLParameter("DOC_CLASS", DocClass));
				db.Parameters.Add(new DBSQLParameter("FORMAT_SIZE", string.IsNullOrEmpty(DocFormat) ? " " : DocFormat));
				sql += " AND docissue.DOC_CLASS = :DOC_CLASS AND nvl(docissue.FORMAT_SIZE, ' ') = :FORMAT_SIZE";
			}
			DataTable documents = db.RunSQLQuery(sql, true);

			var folder = GetFolder(FolderName);
			var outlook = new Outlook.ApplicationClass();
			string target = Path.Combine(Path.GetTempPath(), "IfsSyncFolder");
			Directory.CreateDirectory(target);
			// The count is the smaller of the row count and the limit. A non-numeric LimitNumber
			// falls back to 25, and a null table gives 0. For example, 40 rows with "10" gives 10.
			int count = Math.Min(documents?.Rows.Count ?? 0, int.TryParse(LimitNumber, out int limit) ? limit : 25);
			// If GetFolder found no folder, the loop does not run at all.
			for (int i = 0; i < count && folder != null; i++)
			{
				// Setting e.Cancel makes the final text below show the cancelled message.
				if (worker.CancellationPending)
				{
					e.Cancel = true;
					break;
				}
				DataRow row = documents.Rows[i];
				var doc = new WelralinDocumentInfo { Class = row[0].ToString(), No = row[1].ToString(), Sheet = row[2].ToString(), Rev = row[3].ToString(), Type = "ORIGINAL", LocalPath = target };
				WriteFileToDisk(doc);
				DownloadText = processUpdate;
				// A file that does not open as a mail item stays unmoved. ErrorText keeps only the
				// last such file name.
				if (outlook.Session.OpenSharedItem(Path.Combine(doc.LocalPath, doc.LocalFileName)) is Outlook.MailItem mail)
					mail.Move(folder);
				else
					ErrorText = fileNotMailitem + " " + doc.LocalFileName;
				// For example, after the 3rd of 10 documents the progress is 30.
				Progress = 100.0 * (i + 1) / count;
			}

			DownloadText = e.Cancel ? processCancel : processComplete;
			ProgressVisible = "Hidden";
			BtnStatus = btnClose;
			SyncAllowed = CountAllowed = "True";
		}
	}
}
