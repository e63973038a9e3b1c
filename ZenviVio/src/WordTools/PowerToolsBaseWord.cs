using System.Runtime.InteropServices;
using JaltaRix;

namespace ZenviVio.WordTools
{
    /// <summary>
    /// Base of the Word tools: the Word instance is the one whose application API the add-in created.
    /// </summary>
    public class PowerToolsBaseWord : PowerToolsBase
    {
        [ComVisible(false)]
        protected Microsoft.Office.Interop.Word.Application MsWordApplication;
        [ComVisible(false)]
        protected Microsoft.Office.Interop.Word.Document MsWordDocument;

        protected PowerToolsBaseWord()
        {
            MsWordApplication = Globals.Instance.ApplicationApi?.Application() as Microsoft.Office.Interop.Word.Application;
        }
    }
}
