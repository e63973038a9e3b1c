/*
 * Wraps a DocClassFormatTreeItem in a message object. The constructor stores the item, and the
 * property stays settable afterwards.
 */
using JaltaRix.Dialogs;

namespace JaltaRix.Messages
{
    public class DocClassFormatSelectedMessage
    {
        public DocClassFormatTreeItem DocClassFormatTreeItem { get; set; }

        public DocClassFormatSelectedMessage(DocClassFormatTreeItem docClassFormatTreeItem)
        {
            DocClassFormatTreeItem = docClassFormatTreeItem;
        }
    }
}
