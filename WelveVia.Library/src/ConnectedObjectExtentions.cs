/*
 * Classifies a ConnectedObject into a mode by comparing its object name or base view name with
 * fixed strings; each check is independent, so the document check can hold alongside one of the
 * others.
 */
using WelveVia.Library.Entities;

namespace WelveVia.Library
{
    public static class ConnectedObjectExtentions
    {
        public static bool MatchesToFindDocumentMode(this ConnectedObject connectedObject)
        {
            // Case-sensitive, unlike the view-name checks; a null ObjectNameValue throws
            // NullReferenceException.
            return connectedObject.ObjectNameValue.Equals("DocIssue");
        }
        public static bool MatchesToEquipmentObjectMode(this ConnectedObject connectedObject)
        {
            return connectedObject.BaseViewName.Equals("EQUIPMENT_OBJECT", System.StringComparison.OrdinalIgnoreCase);
        }
        public static bool MatchesToDocumentFolderMode(this ConnectedObject connectedObject)
        {
            // Either view name counts as folder mode, ignoring case, so "doc_subject" also
            // matches.
            return connectedObject.BaseViewName.Equals("DOC_FOLDER", System.StringComparison.OrdinalIgnoreCase) ||
                   connectedObject.BaseViewName.Equals("DOC_SUBJECT", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
