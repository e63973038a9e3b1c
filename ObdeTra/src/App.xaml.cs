/*
 * On startup, wires dispatcher exceptions to break into an attached debugger, sets a 60 fps frame
 * rate, wraps each command-line argument as a document, then shows the main window modally.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ObdeTra.Controls;
using WelralinFndWPF.Helpers;


namespace ObdeTra

{
    public partial class App : Application
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            // The handler never sets Handled, so after any break WPF's usual unhandled-exception
            // behaviour continues.
            Current.DispatcherUnhandledException += (obj, args) =>
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            };

            WpfHelper.SetDesiredFrameRate(60);


            var documents = e.Args.Select(filePath => new DocumentViewModel { FileName = filePath }).ToList();

            var window = new MainWindow(documents, Welralin.Fnd.Base.ADDOMSOType.None, false, false, false, false, null);
            window.ShowDialog();
        }
    }
}
