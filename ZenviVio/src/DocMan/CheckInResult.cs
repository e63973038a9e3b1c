using System.Runtime.InteropServices;

namespace ZenviVio.DocMan
{
    /// <summary>
    /// Result of a document check in.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("3D94F4ED-F105-4033-BA30-B31EED7579F7")]
    [ComSourceInterfaces(typeof(ICheckInResult))]
    public sealed class CheckInResult : ICheckInResult
    {
        #region Properties

        /// <summary>
        /// Indicates if document is checke in
        /// </summary>
        /// <value>
        /// <c>true</c> if [checked in]; otherwise, <c>false</c>.
        /// </value>
        public bool CheckedIn { get; set; }

        /// <summary>
        /// Gets or sets the class.
        /// </summary>
        /// <value>
        /// The class.
        /// </value>
        public string Class { get; set; }

        /// <summary>
        /// Gets or sets the file ext.
        /// </summary>
        /// <value>
        /// The file ext.
        /// </value>
        public string FileExt { get; set; }

        /// <summary>
        /// Gets or sets Name of the local file.
        /// </summary>
        /// <value>
        /// Name of the local file.
        /// </value>
        public string LocalFileName { get; set; }

        /// <summary>
        /// Gets or sets the local path.
        /// </summary>
        /// <value>
        /// The local path.
        /// </value>
        public string LocalPath { get; set; }

        /// <summary>
        /// Gets or sets the no.
        /// </summary>
        /// <value>
        /// The no.
        /// </value>
        public string No { get; set; }

        /// <summary>
        /// Gets or sets the obj id.
        /// </summary>
        /// <value>
        /// The obj id.
        /// </value>
        public string ObjId { get; set; }

        /// <summary>
        /// Gets or sets the obj version.
        /// </summary>
        /// <value>
        /// The obj version.
        /// </value>
        public string ObjVersion { get; set; }

        /// <summary>
        /// Gets or sets the rev.
        /// </summary>
        /// <value>
        /// The rev.
        /// </value>
        public string Rev { get; set; }

        /// <summary>
        /// Gets or sets the sheet.
        /// </summary>
        /// <value>
        /// The sheet.
        /// </value>
        public string Sheet { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; } 

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckInResult" /> class.
        /// </summary>
	    public CheckInResult()
        {
            // Every string starts empty instead of null, so COM callers can read any property
            // without a null check.
            CheckedIn = false;
            Class = string.Empty;
            FileExt = string.Empty;
            LocalFileName = string.Empty;
            LocalPath = string.Empty;
            No = string.Empty;
            ObjId = string.Empty;
            ObjVersion = string.Empty;
            Rev = string.Empty;
            Sheet = string.Empty;
            Title = string.Empty;
            Type = string.Empty;
            // ErrorMessage stays empty unless a check-in failure fills it in.
            ErrorMessage = string.Empty;
        }

    }
}
