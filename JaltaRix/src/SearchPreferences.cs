namespace JaltaRix
{
    /// <summary>Preferences of the search dialogs shared by the add-ins in this process.</summary>
    public static class SearchPreferences
    {
        /// <summary>Whether the search dialog stays open after a document is opened from it.</summary>
        public static bool KeepItOpen { get; set; }
    }
}
