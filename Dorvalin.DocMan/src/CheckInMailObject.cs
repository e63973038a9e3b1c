/*
 * A plain data holder pairing a mail count with a folder path; it has no behavior.
 */
using JaltaRix.ApplicationAPI;


namespace Dorvalin.DocMan
{
    public class CheckInMailObject
    {
        #region fields
        public int CheckInMailCount { get; set; }
        public string FolderPath { get; set; }


        #endregion
    }


}
