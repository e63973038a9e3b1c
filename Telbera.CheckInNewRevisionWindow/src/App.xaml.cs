using System.Windows;

namespace Telbera.CheckInNewRevisionWindow {
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application {
    /// <summary>
    /// The first window opens via StartupUri in App.xaml, not here.
    /// </summary>
    public App() {
    }
  }
}
