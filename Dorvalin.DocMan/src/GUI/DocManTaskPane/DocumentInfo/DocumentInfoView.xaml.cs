namespace Dorvalin.DocMan.GUI.DocManTaskPane.DocumentInfo
{
    /// <summary>
    /// Interaction logic for DocumentInfoView.xaml
    /// </summary>
    public partial class DocumentInfoView
    {
        /// <summary>
        /// Bound to its view model through DataContext, not created here.
        /// </summary>
        public DocumentInfoView()
        {
            InitializeComponent();
        }
    }
}
