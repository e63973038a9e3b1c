using System.Windows;
using Welralin.Fnd.Base;

namespace WelveVia.UI
{
    /// <summary>
    /// WelveVia.UI.exe: opens the document search; words given on the command line are searched for
    /// in the key attributes at once.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SearchDialog.SearchDocuments(false, default(ADDOMSOType), string.Join(" ", e.Args));
            Shutdown();
        }
    }
}
