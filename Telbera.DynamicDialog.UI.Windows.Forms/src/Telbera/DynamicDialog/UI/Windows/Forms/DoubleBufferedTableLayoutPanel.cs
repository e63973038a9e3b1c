/*
 * A table layout panel that switches on double buffering when constructed, which reduces repaint
 * flicker; a failure to set it is ignored.
 */
using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms
{
    public sealed class DoubleBufferedTableLayoutPanel : TableLayoutPanel
    {
        public DoubleBufferedTableLayoutPanel()
        {
            try
            {
                DoubleBuffered = true;
            }
            catch
            {
                // ignored
            }
        }
    }
}
