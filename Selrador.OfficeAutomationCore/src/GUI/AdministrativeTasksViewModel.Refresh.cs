using System;
using System.IO;

namespace Selrador.OfficeAutomationCore.GUI
{
    public partial class AdministrativeTasksViewModel
    {
        /// <summary>
        /// Refreshes the prepared documents one at a time: the document is opened in Word and left to the template builder,
        /// which, once the document's state has been read and while RefreshXmlMode is on, refreshes its XML map, saves and
        /// closes it; its Close event starts the next one. A document that fails to open is copied to RefreshXmlFailed.
        /// After the last one the refresh mode is switched off.
        /// </summary>
        private void RefreshDocument(int index)
        {
            if (index >= preparedDocuments.Count)
            {
                JaltaRix.Globals.AGlobal.RefreshXmlMode = false;
                _notification.StatusMessage = "100%";
                _notification.Close();
                return;
            }

            var doc = preparedDocuments[index];
            string path = Path.Combine(doc.LocalPath, doc.LocalFileName);
            _notification.ProgressInfo.Progress = 100 * index / preparedDocuments.Count;
            _notification.StatusMessage = _notification.ProgressInfo.Progress + "%";
            try
            {
                var document = _app.Documents.Open(path);
                ((Microsoft.Office.Interop.Word.DocumentEvents2_Event)document).Close += WordDocument_Close;
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(string.Format("Refresh of {0} failed: {1}", path, ex.Message), Welralin.Fnd.Base.WELRALINTraceStatus.Error);
                File.Copy(path, Path.Combine(failedFolder, doc.LocalFileName), true);
                WordDocument_Close();
            }
        }
    }
}
