/*
 * Holds one stored profile setting (profile id, section, entry and value). OutlookSyncFolders
 * groups these rows by section and picks values by entry name.
 */
using System.Windows.Controls;

namespace JaltaRix
{
    public class OutlookSyncFolderProperties 
    {
        public string PROFILE_ID { get; set; }
        public string PROFILE_SECTION { get; set; }
        public string PROFILE_ENTRY { get; set; }
        public string PROFILE_VALUE { get; set; }

        /// <summary>
        /// Every field starts as an empty string rather than null, so calls such as
        /// PROFILE_ENTRY.Contains do not throw on a default instance.
        /// </summary>
        public OutlookSyncFolderProperties()
        {
            this.PROFILE_ID = string.Empty;
            this.PROFILE_SECTION = string.Empty;
            this.PROFILE_ENTRY = string.Empty;
            this.PROFILE_VALUE = string.Empty; ;
        }
        public OutlookSyncFolderProperties(string id, string section, string entry, string value)
        {
            this.PROFILE_ID = id;
            this.PROFILE_SECTION = section;
            this.PROFILE_ENTRY = entry;
            this.PROFILE_VALUE = value;
        }
    }
}
