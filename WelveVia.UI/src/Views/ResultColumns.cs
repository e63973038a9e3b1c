/*
 * Builds the default column set for a results grid: ten columns in a fixed order, each pairing a
 * string key with header text taken from the project resources.
 */
using System.Collections.ObjectModel;
using System.Security.Permissions;
using System.Security.Policy;
using WelralinFndWPF.Controls;
using WelveVia.UI.Properties;

namespace WelveVia.UI.Views
{
    public class ResultColumns
    {
        /// <summary>
        /// Returns a new collection on every call, so one caller can add, remove or reorder columns
        /// without changing the set another caller got.
        /// </summary>
        public static ObservableCollection<WelralinDataColumn> Default()
        {
            return new ObservableCollection<WelralinDataColumn>
            {
                new WelralinDataColumn("FileExtension", Resources.hdrType),
                new WelralinDataColumn("NoRev", Resources.hdrDocument),
                new WelralinDataColumn("Title", Resources.hdrTitle),
                new WelralinDataColumn("ClassFullDescription", Resources.hdrClass),
                new WelralinDataColumn("DocumentState", Resources.hdrState),
                new WelralinDataColumn("Responsible", Resources.Responsible),
                new WelralinDataColumn("LastActionFullDescription", Resources.hdrLastAction),
                new WelralinDataColumn("HitRate", Resources.hdrHitRate),
                new WelralinDataColumn("ObjectConnections", Resources.hdrObjectConnections),
                new WelralinDataColumn("FileState", Resources.hdrFileState)
            };
        }
    }
}
