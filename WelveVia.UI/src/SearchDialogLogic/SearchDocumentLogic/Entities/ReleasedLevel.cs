namespace WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities
{
    /// <summary>
    /// The display text is Description, so a null Description displays as empty in bound lists.
    /// </summary>
    public class ReleasedLevel
    {
        #region PROPERTIES
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description { get; set; }
        #endregion

        #region METHODS

        public override string ToString()
        {
            return Description;
        }
        #endregion
    }
}
