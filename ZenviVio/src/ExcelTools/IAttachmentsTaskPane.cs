/*
 * Exposes an attachments task pane to COM: attaching an object, showing or hiding the pane through
 * ShowHide, removing all attachments, and a ResultHolder in Result.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.WPF;
using System.Runtime.InteropServices;

namespace ZenviVio.ExcelTools
{
    public interface IAttachmentsTaskPane : IComInterface
    {
        [DispId(0)]
        ResultHolder Result { get; }
        [DispId(1)]
        void AttachObject();
        [DispId(2)]
        void ShowHide();
        [DispId(3)]
        void RemoveAllAttachments();
    }
}
