using System.Windows.Forms;

namespace JaltaRix.GUI
{
    /// <summary>The class/format picker of the task pane: a drop-down list of DocClassFormat items whose list the pane closes when it hides.</summary>
    public class ComboTree : ComboBox
    {
        public void ClosePopupForm() => DroppedDown = false;
    }
}
