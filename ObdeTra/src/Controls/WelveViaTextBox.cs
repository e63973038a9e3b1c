using WelralinFndWPF.Controls;

namespace ObdeTra.Controls
{
    /// <summary>The read-only box of object connections; a click on it opens the object search.</summary>
    public class WelveViaTextBox : WelralinTextBox
    {
    }
}
