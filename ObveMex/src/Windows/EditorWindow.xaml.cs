using System.Windows;
using ObveMex.ViewModels;

namespace ObveMex.Windows
{
    /// <summary>
    /// The signature editor: personal information and signature tabs over EditorWindowModel, which
    /// loads on open and is disposed on close.
    /// </summary>
    public partial class EditorWindow : Window
    {
        public UserImpersonationContext _userImpersonationContext;

        public EditorWindow()
        {
            InitializeComponent();
            // Logs on as the connection's user (with single sign-on, the Windows user).
            _userImpersonationContext = new UserImpersonationContext { Impersonating = SignatureEditorDataContext.Connect() };
            var model = new EditorWindowModel();
            model.OnCloseClicked = Close;
            DataContext = model;
            Loaded += (s, e) => model.InitializeDataAsync();
            Closed += (s, e) => model.Dispose();
        }
    }

    public class UserImpersonationContext
    {
        public bool Impersonating { get; set; }
    }
}
