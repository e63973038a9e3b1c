namespace JaltaRix
{
    //The startup criteria needed to create the dynamic dialog (the companies concept has already taken place before)
    public class DynamicDialogStartupConditions
    {
        /// <summary>
        /// Plain settings holder. Nothing here sets or checks a value, so callers decide every
        /// default.
        /// </summary>
        public bool FLEXIBLE_NUMBERING { get; set; }
        public bool DYN_DIALOG_XML_EXIST { get; set; }
        public string DOC_NUMBER_DEFINITION_STRING { get; set; }
        public string CLIENT_CONFIGURATION { get; set; }
        public string PROFILE_ID { get; set; }
        public string DYNAMIC_DIALOG_XML { get; set; }
    }

}
