/*
 * String keys, a key prefix, a URI scheme and a separator. As const values they are copied into
 * calling assemblies at build time, so changing one means rebuilding the callers.
 */
namespace Oas.Constants
{
  public static class ParameterConstants
  {
    public const string Command = "CMD";
    public const string DocClass = "DOC_CLASS";
    public const string DocFormat = "DOC_FORMAT";
    public const string DocLanguage = "DOC_LANGUAGE";
    public const string DocTitle = "DOC_TITLE";
    public const string Lock = "LOCK";
    /// <summary>
    /// Ends with an underscore and is a prefix, not a whole key like the others.
    /// </summary>
    public const string VariablePrefix = "PARAM_";

    public const string Order_No = "ORDER_NO";
    public const string Key_No = "KEY_NO";

    public const string FormViewStatus = "FORM_VIEW_STATUS";
    public const string TargetEnvironment = "TARGET_ENV";

    public const string Body = "BODY";
    public const string Bcc = "BCC";
    public const string Attachments = "ATTACHMENTS";
    public const string Profile = "PROFILE";
    public const string Subject = "SUBJECT";
    public const string UpdateHistory = "UPDATEHISTORY";
    public const string PostRunUpdate = "POST_RUN_UPDATE";

    /// <summary>
    /// Its value, HTML2RTF, differs from the member name.
    /// </summary>
    public const string Html_Rtf = "HTML2RTF";

    public const string UriScheme = "oasexe";
    /// <summary>
    /// The only char constant here; all the others are strings.
    /// </summary>
    public const char UriSplitCharacter = '&';

    public const string Exchange = "EXCHANGE";
  }
}
