using System.Windows;
using WelralinFndWPF.Styles;

namespace WelralinFndWPF.Controls
{
    /// <summary>
    /// A window that the plain WPF handles for the system DPI; the base of WelralinWindow.
    /// </summary>
    public class DpiAwareWindow : Window
    {
    }

    /// <summary>
    /// The framework's window: styled by the current theme (the style keyed by this type), with
    /// BackgroundContent drawn behind the content.
    /// </summary>
    public class WelralinWindow : DpiAwareWindow
    {
        public static readonly DependencyProperty BackgroundContentProperty =
            DependencyProperty.Register("BackgroundContent", typeof(object), typeof(WelralinWindow), new PropertyMetadata(null));

        public WelralinWindow()
        {
            AppearanceManager.Sync();
            SetResourceReference(StyleProperty, typeof(WelralinWindow));
        }

        public object BackgroundContent
        {
            get { return GetValue(BackgroundContentProperty); }
            set { SetValue(BackgroundContentProperty, value); }
        }
    }
}
