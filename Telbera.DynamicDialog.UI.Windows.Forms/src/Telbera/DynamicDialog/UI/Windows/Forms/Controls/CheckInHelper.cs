/*
 * Saves Outlook mail items and attachments to temporary files and checks them in as documents
 * through DataAccess.CreateAndCheckInDocument. GeneratePreviewNumber builds a keyed attribute
 * string from a MailObject, checks it in with number creation mode "PREVIEW" at the PRELIMINARY
 * stage, and returns the resulting document number. The two private helpers do the same for a
 * whole message saved as .msg or for a single attachment, and also set the mail id and the sender
 * and recipient addresses. They choose the RELEASE or PRELIMINARY stage, delete the temporary file
 * afterwards, and leave error text in the shared static _error field.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using JaltaRix;
using DataAccess = JaltaRix.DataAccess;
using Globals = JaltaRix.Globals;
using Microsoft.Office.Interop.Outlook;
using Telbera.DynamicDialog.UI.Windows.Forms.Behaviours;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
	public static class CheckInHelper
	{
		#region 生成预览编号
		/// <summary>
		/// 生成预览编号
		/// </summary>
		public static string GeneratePreviewNumber(object mailObject)
		{
			
			// Stays empty and is returned as is when mailObject is null.
			string docNo = string.Empty;
			if (mailObject != null)
			{
				// mailObject must be a MailObject; otherwise the as-cast yields null and the next
				// member access throws.
				var mo = mailObject as MailObject;
				string domainInfo = null;
				// Each AddToAttr result is passed into the next call, adding the keys in the order
				// PROJECT_ID, SUB_PROJECT_ID, DOC_CLASS and FORMAT_SIZE.
				domainInfo = WelralinClientSys.AddToAttr(domainInfo, "PROJECT_ID", mo.Project);
				domainInfo = WelralinClientSys.AddToAttr(domainInfo, "SUB_PROJECT_ID", mo.SubProject);
				domainInfo = WelralinClientSys.AddToAttr(domainInfo, "DOC_CLASS", mo.DocClass);
				domainInfo = WelralinClientSys.AddToAttr(domainInfo, "FORMAT_SIZE", mo.DocFormat);

				// LocalPath starts as the check-out folder and is replaced only when Content is a
				// MailItem or an Attachment; other content leaves the file fields unset.
				var doc = new WelralinDocumentInfo
				{
					Class = mo.DocClass,
					FormatSize = mo.DocFormat,
					LocalPath = WelralinRegistry.IFSCheckOutFolder(false),
					NumberKeyInput = domainInfo,
					NumberCreationMode = "PREVIEW",
					Title = mo.Title
				};

				if (mo.Content is MailItem)
				{
					var mi = mo.Content as MailItem;
					// The .tmp file GetTempFileName creates is deleted and only its unique name is
					// reused, so tmpAB12.tmp becomes tmpAB12.msg, which SaveAs then creates.
					var msgTmpFile = Path.GetTempFileName();
					File.Delete(msgTmpFile);
					msgTmpFile = Path.ChangeExtension(msgTmpFile, ".msg");
					mi.SaveAs(msgTmpFile, OlSaveAsType.olMSG);
					Globals.Instance.SaveMailBodyAsPdfIfRequired(mi, msgTmpFile, doc.Class);
					// Substring(1) strips the leading dot, so ".msg" gives "MSG".
					doc.FileExt = Path.GetExtension(msgTmpFile).Substring(1).ToUpper();
					doc.LocalFileName = Path.GetFileName(msgTmpFile);
					doc.LocalPath = Path.GetDirectoryName(msgTmpFile);
				}
				else if (mo.Content is Attachment)
				{
					var attachment = mo.Content as Attachment;
					var tmpFile = Path.GetTempFileName();
					File.Delete(tmpFile);
					// The attachment's own extension is kept so FileExt matches the content, e.g.
					// "report.pdf" gives "PDF". An attachment name without an extension gives an
					// empty FileExt.
					tmpFile = Path.ChangeExtension(tmpFile, Path.GetExtension(attachment.FileName));
					attachment.SaveAsFile(tmpFile);
					doc.FileExt = Path.GetExtension(tmpFile).TrimStart('.').ToUpper();
					doc.LocalFileName = Path.GetFileName(tmpFile);
					doc.OriginalFileName = Path.GetFileName(attachment.FileName);
					doc.LocalPath = Path.GetDirectoryName(tmpFile);
				}

				// 试图检入该文档
				var accessor = new DataAccess();
				bool inReview = false;
				var revisionStage = "PRELIMINARY";
				accessor.CreateAndCheckInDocument(doc, revisionStage, string.Empty, ref inReview, false, false);
				// The number is read from doc.No after the check-in call.
				docNo = doc.No;
			}
			
			return docNo;
		}
		#endregion

		#region 将发送的邮件附件保存到过程目录下
		private static bool CheckInMailItemFtp(MailItem mi, WelralinDocumentInfo doc, bool toRelease)
		{
			var accessor = new DataAccess();
			// The message id is read before the message is saved and is later attached to the
			// document through SetMailId.
			var mid = Globals.GetMessageId(mi);
			WelralinDebug.Instance.WriteLine("[CheckInMailItem] MessageId: " + mid);
			bool success = false;
			// 保存附件到临时目录
			var msgTmpFile = Path.GetTempFileName();
			File.Delete(msgTmpFile);
			msgTmpFile = Path.ChangeExtension(msgTmpFile, ".msg");
			mi.SaveAs(msgTmpFile, OlSaveAsType.olMSG);
			Globals.Instance.SaveMailBodyAsPdfIfRequired(mi, msgTmpFile, doc.Class);
			doc.FileExt = Path.GetExtension(msgTmpFile).Substring(1).ToUpper();
			doc.LocalFileName = Path.GetFileName(msgTmpFile);
			doc.LocalPath = Path.GetDirectoryName(msgTmpFile);
			WelralinDebug.Instance.WriteLine($"[CheckInMailItem] Format: {doc.FormatSize}");

			// 设置邮件ID和From/To地址
			doc.SetMailId(mid, string.Empty);
			doc.FromAddress = mi.SenderName;
			// Each recipient address is followed by "; ", so recipients a and b give "a; b; ", and
			// no recipients give an empty string.
			doc.ToAddress = mi.Recipients.Cast<Recipient>().Aggregate(string.Empty, (current, rcp) => current + (rcp.Address + "; "));

			// 试图检入该文档
			bool inReview = false;
			// Success requires both a true result and an empty GetLastError; a true result with
			// error text still returns false but keeps the text in _error.
			if (accessor.CreateAndCheckInDocument(doc, toRelease ? "RELEASE" : "PRELIMINARY", string.Empty, ref inReview, false, false))
			{
				string errorMessage = accessor.GetLastError();
				if (!string.IsNullOrEmpty(errorMessage))
				{
					// 可能已经查错,但是还是成功创建了
					_error = errorMessage;
				}
				else
				{
					success = true;
				}
			}
			else
			{
				_error = accessor.GetLastError();
			}
			// Runs whether or not the check-in succeeded, but an exception thrown earlier skips it
			// and leaves the .msg file behind.
			File.Delete(msgTmpFile);
			return success;
		}

		private static bool CheckInAttachmentFtp(MailItem mi, Attachment item, WelralinDocumentInfo doc, bool silent, bool toRelease)
		{

			var accessor = new DataAccess();
			var mid = Globals.GetMessageId(mi);
			bool success = false;
			// 保存附件到临时目录
			var tmpFile = Path.GetTempFileName();
			File.Delete(tmpFile);
			// The attachment's own extension is kept, so "plan.docx" gives FileExt "DOCX".
			tmpFile = Path.ChangeExtension(tmpFile, Path.GetExtension(item.FileName));
			item.SaveAsFile(tmpFile);
			doc.FileExt = Path.GetExtension(tmpFile).TrimStart('.').ToUpper();
			doc.LocalFileName = Path.GetFileName(tmpFile);
			doc.OriginalFileName = Path.GetFileName(item.FileName);
			doc.LocalPath = Path.GetDirectoryName(tmpFile);
			// 设置邮件ID和From/To地址
			doc.SetMailId(mid, item.FileName);
			doc.FromAddress = mi.SenderName;
			doc.ToAddress = mi.Recipients.Cast<Recipient>().Aggregate(string.Empty, (current, rcp) => current + (rcp.Address + "; "));

			// 试图检入该文档
			bool inReview = false;
			if (accessor.CreateAndCheckInDocument(doc, toRelease ? "RELEASE" : "PRELIMINARY", string.Empty, ref inReview, false, false))
			{
				string errorMessage = accessor.GetLastError();
				if (!string.IsNullOrEmpty(errorMessage))
				{
					// 可能已经查错,但是还是成功创建了
					_error = errorMessage;
				}
				else
				{
					success = true;
				}
			}
			else
			{
				_error = accessor.GetLastError();
			}
			File.Delete(tmpFile);
			return success;

		}
		#endregion

		/// <summary>
		/// Shared by all calls; a failing check-in overwrites it, and a successful one does not
		/// clear it.
		/// </summary>
		private static string _error = string.Empty;
	}
}
