using System.Collections.Generic;
using System.IO;
using JaltaRix.Welvoro.Annotations;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaRix.Domain
{
    /// <summary>One receiver of a mass communication: who gets it, how, and the document revision it is stored in.</summary>
    public class Notice
    {
        [MergeId] public string MassComId { get; set; }
        [MergeId] public string ReceiverName { get; set; }
        public string OwnerName { get; set; }
        public string CommunicationMethod { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public string DocClass { get; set; }
        public string DocNo { get; set; }
        public string DocSheet { get; set; }
        public string DocRev { get; set; }
        public bool SentToPrinter { get; set; }
        public List<NoticeLine> Properties { get; set; } = new List<NoticeLine>();
    }

    /// <summary>A line of a mass communication that a notice covers.</summary>
    public class NoticeLine
    {
        public string LineNo { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A document sent along with the notices of a mass communication.</summary>
    public class WelvoroAttachment
    {
        public bool ToBePrinted { get; set; }
        public string DocClass { get; set; }
        public string DocNumber { get; set; }
        public string DocSheet { get; set; }
        public string DocRevision { get; set; }
        public string DownloadedName { get; set; }
    }

    /// <summary>The ERP side of a mass communication: the head the merge document is connected to, and its notice documents.</summary>
    public static class Documents
    {
        /// <summary>The mass communication the active document is connected to.</summary>
        public static string MassComId =>
            WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", Globals.Instance.ApplicationApi?.GetConnectedObjectValue("CCcMassComObjectHead") ?? string.Empty);

        /// <summary>Checks a generated notice in to the notice's document revision.</summary>
        public static void Upload(Notice notice, FileInfo file)
        {
            var doc = new WelralinDocumentInfo { Class = notice.DocClass, No = notice.DocNo, Sheet = notice.DocSheet, Rev = notice.DocRev, LocalFileName = file.Name, LocalPath = file.DirectoryName };
            var da = new DataAccess();
            if (!da.CheckInExisting(doc, string.Empty, false, out bool canceled) || canceled)
                throw new IOException($"Check-in of {file.Name} failed: {da.GetLastError()}");
        }

        public static void SetPrintOutInProgress(string state) => Run("Set_Print_Out_In_Progress", state);
        public static void SetHeadComplete() => Run("Set_Complete", null);

        private static void Run(string procedure, string state)
        {
            var cmd = new DBCommand { CommandString = $"begin {Globals.AGlobal._gConnection.AppOwner}.C_Mass_Com_Head_API.{procedure}(:MASS_COM_ID{(state == null ? "" : ", :STATE")}); end;" };
            cmd.Columns.Add(new DBAttribute("MASS_COM_ID", MassComId, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            if (state != null) cmd.Columns.Add(new DBAttribute("STATE", state, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            if (!new DataAccess().ExecuteDbCommand(cmd))
                WelralinDebug.Instance.WriteLine($"C_Mass_Com_Head_API.{procedure} failed", WELRALINTraceStatus.Warning);
        }
    }

    /// <summary>Sends the SMS and e-mail notices through the ERP's messaging.</summary>
    public static class Communication
    {
        public const int MaxSmsLength = 918;
        public const int MaxSubjectLength = 200;
        public const int MaxEmailLength = 32000;

        public static void SendSms(Notice notice, string text) => Send("Send_Sms", notice.MobileNumber, null, text);
        public static void SendEmail(Notice notice, string subject, string text) => Send("Send_Email", notice.Email, subject, text);

        private static void Send(string procedure, string receiver, string subject, string text)
        {
            var cmd = new DBCommand { CommandString = $"begin {Globals.AGlobal._gConnection.AppOwner}.C_Mass_Com_Util_API.{procedure}(:RECEIVER, :SUBJECT, :TEXT); end;" };
            cmd.Columns.Add(new DBAttribute("RECEIVER", receiver, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("SUBJECT", subject ?? string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("TEXT", text, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            var da = new DataAccess();
            if (!da.ExecuteDbCommand(cmd))
                throw new IOException($"Sending to {receiver} failed: {da.GetLastError()}");
        }
    }

    public static class Classifier
    {
        /// <summary>A label sheet is a merge main document of type mailing labels.</summary>
        public static bool IsLabelsDocument(Word.Document document) =>
            document.MailMerge.MainDocumentType == Word.WdMailMergeMainDocType.wdMailingLabels;
    }
}
