namespace WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities
{
    /// <summary>
    /// This is data store value object used to store the settings(properties) that the user
    /// has selected in the framework
    /// </summary>
    public class FileSettings
    {
        #region Public properties

        #region BuildIfsFileName
        /// <summary>
        /// Gets or Sets the BuildIfsFileName status 
        /// </summary>
        public string BuildIfsFileName { get; set; }
        #endregion
        #region IsEditAllowed
        /// <summary>
        /// Gets or Sets the IsEditAllowed status 
        /// </summary>
        public bool IsEditAllowed { get; set; }
        #endregion
        #endregion
    }
}
