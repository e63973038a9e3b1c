/*
 * Declares the framework's enumerations: Office host types, ERP versions, trace levels, attribute
 * types and directions, document property types, license states, products, languages, actions and
 * a flag set of document traits. Most enums give several names the same value, so any spelling a
 * caller uses converts to one number and compares equal. The reverse is not unique: for a value
 * with aliases, ToString returns one of its names, and .NET does not define which, so code should
 * compare values, not names. Enum.TryParse with ignoreCase maps names differing only by case
 * (Unknown, unknown) to the same value anyway.
 */
using System;

namespace Welralin.Fnd.Base
{
    // The callers spell one meaning several ways; each spelling is declared with the same value.

    public enum ADDOMSOType
    {
        /// <summary>
        /// Zero is the default of an unset field, so an ADDOMSOType nobody assigned reads as
        /// Undefined.
        /// </summary>
        Undefined = 0, None = 0, Unknown = 0, unknown = 0, typUnknown = 0,
        Word = 1, WORD = 1, MSWord = 1, WORDPROCESSING = 1, ADDOMSOWord = 1, WELRALIN_MSO_TYPE_WORD = 1,
        acWord = 1, aatWord = 1, typWord = 1, adoMsoTypeNormal = 1,
        Excel = 2, EXCEL = 2, excel = 2, ADDOMSOXcel = 2, WELRALIN_MSO_TYPE_EXCEL = 2, acExcel = 2, aatExcel = 2, typExcel = 2,
        PowerPoint = 3, ADDOMSOPowerpnt = 3, acPowerPoint = 3, aatPowerPoint = 3, typPowerPoint = 3,
        Outlook = 4, OLApp = 4, ADDOMSOOutlook = 4, aOutlook = 4, acOutlook = 4, aatOutlook = 4, typOutlook = 4, adoMsoTypeOutlook = 4,
        Acrobat = 5, PDF = 5, aatAdobe = 5,
        typVisio = 6,
        aDesktop = 7,
        odbc = 8,
        aatAny = 9,
    }

    // (int) of a version is compared with 9: above it the cloud-style pages are used.
    public enum ADDOIFSVersion
    {
        IFSApplicationsUndefined = 0,
        IFSVersion422 = 1,
        IFSVersion5 = 2,
        Odyssey2004 = 3,
        Touchpoint = 4,
        IFSVersion71 = 5,
        IFS75 = 6, adIfs75 = 6,
        /// <summary>
        /// All these aliases share the value 7, so IFS7 == WELRALIN_IFS_VERSION_7 holds.
        /// </summary>
        IFS7 = 7, IFS70 = 7, Ifs7 = 7, IFS_7 = 7, SEVEN = 7, VERSION_7 = 7, VersionIFS7 = 7, WELRALIN7 = 7,
        WELRALIN_IFS7 = 7, WELRALIN_IFS_VERSION_7 = 7,
        IFS8 = 8, IFS80 = 8, Ifs8 = 8, IFS_8 = 8, IFSVersion8 = 8, VERSION_8 = 8, VersionIFS8 = 8,
        WELRALIN_IFS_VERSION_8 = 8, adIfs8 = 8,
        IFS9 = 9, IFS90 = 9, Ifs9 = 9, Ifs90 = 9, IFSVersion9 = 9, VersionIFS9 = 9, WELRALIN9 = 9,
        /// <summary>
        /// Against the threshold of 9, IFS10 (10), IFSCloud (11) and Aurena (12) are above it and
        /// get the cloud-style pages, while IFS9 (9) is not above it and does not.
        /// </summary>
        IFS10 = 10, Ifs10 = 10, ifs10 = 10, IFS_10 = 10, TEN = 10, VersionIFS10 = 10, WELRALIN_IFS10 = 10,
        WELRALIN_IFS_VERSION_10 = 10,
        IFSCloud = 11, IFSCLOUD = 11, IFSC = 11,
        Aurena = 12,
        // Names whose place in the order the callers do not show; kept below 10 (negative) so no
        // page choice counts them as cloud.
        IFSVersionApps9 = -1,
        Ifs2016 = -2,
        Ifs2018 = -3,
        Ifs2019 = -4,
        FND = -5,
        IFS_COMMON = -6,
        Advanced = -7,
    }

    // Ordered by severity: a message is logged when its level is at or below the trace level;
    // DISPLAYMESSAGE is also shown to the user.
    public enum WELRALINTraceStatus
    {
        /// <summary>
        /// Because the level test is "at or below", DISPLAYMESSAGE at -1 passes every named trace
        /// level, Always included.
        /// </summary>
        DISPLAYMESSAGE = -1,
        Always = 0, Enabled = 0, WELRALINFramework = 0,
        Critical = 1, Bug = 1,
        /// <summary>
        /// Worked example with the default trace level Warning (4): Error (2) and Exception (3) are
        /// logged, while Info (5), Debug (6) and Verbose (7) are dropped.
        /// </summary>
        Error = 2, ERROR = 2, ATS_ERROR = 2, DBTRACE_ERROR = 2, TraceError = 2, WELRALINTraceStatusError = 2,
        WELRALIN_ERROR = 2, WELRALIN_TRACE_ERROR = 2, WELRALIN_TR_ERROR = 2, ErrorMessage = 2, Fail = 2, Failure = 2,
        Adverse = 2,
        Exception = 3, WelralinTraceException = 3,
        Warning = 4, WARNING = 4, Warn = 4, TraceWarning = 4, WELRALINTraceStatusWarning = 4,
        WELRALIN_TRACE_WARNING = 4, WELRALIN_WARNING = 4, WelralinTraceWarning = 4,
        Info = 5, INFO = 5, Information = 5, DBTRACE_INFO = 5, WELRALIN_INFORMATION = 5, Note = 5, Normal = 5,
        MESSAGE = 5, WelralinTraceMessage = 5, Success = 5, Ok = 5,
        /// <summary>
        /// Style shares 6 with Debug, so it is logged only at trace level Debug or Verbose.
        /// </summary>
        Debug = 6, Style = 6,
        Verbose = 7,
    }

    public enum WELRALINAttrType
    {
        /// <summary>
        /// Null is an alias of AT_UNKNOWN (0), so an unset attribute type and Null cannot be told
        /// apart.
        /// </summary>
        AT_UNKNOWN = 0, Null = 0,
        String = 1, STRING = 1, AString = 1, ATString = 1, DBATTR_STRING = 1, WELRALINAttrTypeString = 1,
        WELRALIN_ATTR_STRING = 1, WELRALIN_STRING = 1, varchar2 = 1, Text = 1,
        Number = 2,
        Integer = 3, WELRALINAttrTypeInteger = 3,
        Date = 4,
        Time = 5,
        TimeStamp = 6,
        Boolean = 7,
        ATClob = 8,
        Binary = 9, BLOB = 9, DBATTR_BINARY = 9, WELRALINAttrTypeRaw = 9, WELRALIN_ATTR_DATA = 9,
    }

    public enum WELRALINAttrDirection
    {
        /// <summary>
        /// ADD is an alias of Input (0), as DBATTR_READ is of Output (1), so these names carry a
        /// direction and nothing else.
        /// </summary>
        Input = 0, DBInput = 0, INPUT_PARAMETER = 0, PARAMETER = 0, WELRALINAttrDirectionIn = 0, WELRALIN_INPUT = 0,
        WELRALIN_IN_ATTR = 0, DBATTR_WRITE = 0, ADD = 0,
        Output = 1, DBOutput = 1, AD_OUTPUT = 1, WELRALINAttrDirectionOut = 1, WELRALIN_OUTPUT = 1, WELRALIN_OUT_ATTR = 1,
        DBATTR_READ = 1,
        InputOutput = 2, InOut = 2, DBInputOutput = 2, WELRALINAttrDirectionInOut = 2, DBATTR_READ_WRITE = 2,
    }

    public enum WELRALINDocPropType
    {
        /// <summary>
        /// User shares 0 with String, so a user property is handled as text.
        /// </summary>
        String = 0, STRING = 0, StringType = 0, Text = 0, adTxt = 0, typText = 0, User = 0,
        Number = 1,
        Date = 2, DATE = 2, typDate = 2,
    }

    public enum WELRALINLicenseState
    {
        NotInitialized = 0,
        Validated = 1,
        Demo = 2,
        Trial = 3,
        /// <summary>
        /// The WELRALIN_LIC_* names alias Expired and NotActivated. Validated (1) is the only state
        /// declared for a checked licence.
        /// </summary>
        Expired = 4, LicenseExpired = 4, WELRALIN_LIC_EXPIRED = 4,
        Suspended = 5,
        NotActivated = 6, WELRALIN_LIC_INVALID = 6,
        Unreachable = 7,
    }

    public enum WELRALINProducts
    {
        /// <summary>
        /// No values are given, so members number 0 to 6 in declaration order, and reordering them
        /// changes every stored number.
        /// </summary>
        OASIFSClient,
        ZenviVio,
        AutoPdf,
        welralinSignature,
        WELRALIN_BUILDING_BLOCKS,
        WELRALIN_INFORMATION_MERGER,
        WELRALIN_LABELS_AND_MAILINGS,
    }

    public enum WELRALINLanguage
    {
        UNKNOWN,
        INTERNATIONAL,
        ENGLISH,
        NORWEGIAN,
        SWEDISH,
    }

    /// <summary>
    /// DoIt is an alias of Do, so both compare equal.
    /// </summary>
    public enum WELRALINAction { Check, Prepare, Do, DoIt = Do }

    public enum WELRALINOperationType { New, Modify, Remove }

    public enum WELRALINCheckOutApplication { NativeFileSystem }

    public enum WELRALINRegistryAccess { CurrentUser, LocalMachine }

    public enum ADDODBAccessMethod { METHOD_ODP, METHOD_REST }

    /// <summary>
    /// Flags lets values be combined with |. Each member except None is a distinct power of two, so
    /// Word | Check_IN is 1 + 1024 = 1025, and each trait is tested with &amp;.
    /// </summary>
    [Flags]
    public enum DocType
    {
        None = 0,
        Word = 1,
        Excel = 2,
        ooApplication = 4,
        Ifs = 8,
        Spp = 16,
        Folder = 32,
        ColorDisplay = 64,
        EditPossible = 128,
        DownloadOnly = 256,
        Save_As = 512,
        Check_IN = 1024,
        Embed = 2048,
        IsChecked = 4096,
    }
}
