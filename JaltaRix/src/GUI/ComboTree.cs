using System;
using System.Linq;
using System.Windows.Forms;

namespace JaltaRix.GUI
{
    /// <summary>The class/format picker of the task pane: a drop-down list of DocClassFormat items whose list the pane closes when it hides.</summary>
    public class ComboTree : ComboBox
    {
        /// <summary>Raised when a picker loses the focus, so that its pane closes the list.</summary>
        public static event Action frmDeactivate;

        public void ClosePopupForm() => DroppedDown = false;

        /// <summary>Selects the item of the same class and format; none when there is no such item.</summary>
        public void SetSelected(DocClassFormat classFormat)
        {
            SelectedItem = Items.OfType<DocClassFormat>().FirstOrDefault(i => i.DocClass?.Value == classFormat?.DocClass?.Value
                                                                           && i.DocFormat?.Value == classFormat?.DocFormat?.Value);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            frmDeactivate?.Invoke();
        }
    }
}
