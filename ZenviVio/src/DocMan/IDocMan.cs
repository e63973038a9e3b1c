/*
 * Declares the COM surface for document handling. It can check the current file in as a new or an
 * existing document, check a named file in as a new revision, check out and release, list formats
 * and classes, save a workbook without macros and view a document. The three check-in calls return
 * a CheckInResult, and Result exposes a ResultHolder.
 */
using Welralin.Fnd.Base;
using System.Collections;
using System.Runtime.InteropServices;


namespace ZenviVio.DocMan
{
    public interface IDocMan : IComInterface
    {
        [DispId(0)]
        ResultHolder Result { get; }
        /// <summary>
        /// Optional parameter defaults are compiled into each C# caller, so changing a default here
        /// does not change callers that are already built.
        /// </summary>
        [DispId(1)]
        CheckInResult CheckInExistingDocument(bool closeAfterCheckIn = true, bool showWindow = false);
        [DispId(2)]
        CheckInResult CheckInNewDocument(string docClass, string docFormat, string title
            , bool closeAfterCheckIn = true, bool showWindow = false, bool forceIfs = false);
        [DispId(3)]
        void CheckOutDocument();
        [DispId(4)]
        void ReleaseDocument();
        /// <summary>
        /// Both listings return an untyped ArrayList, so callers must cast each element themselves.
        /// </summary>
        [DispId(5)]
        ArrayList GetDocFormats();
        [DispId(6)]
        ArrayList GetDocClasses();
        [DispId(7)]
        void SaveWorkbookWithoutMacros(bool supressWarning, bool removeOldFile);
        /// <summary>
        /// command defaults to ViewCommand.CheckExist and path to an empty string, so a call that
        /// passes only number and class uses that command.
        /// </summary>
        [DispId(8)]
        bool ViewDocument(string docNo, string docClass, ViewCommand command = ViewCommand.CheckExist, string path = "");
        [DispId(9)]
        CheckInResult CheckInFileAsNewRevision(string docNo, string docClass, string docSheet, string filename,
            string docRevision, string revisionText = "", string title = "", string docNewRevision = "",
            string docExtraAttributes = "", bool toRelease = false);
   }
}
