/*
 * Seven command codes, each an uppercase string token.
 */
namespace Oas.Constants
{
  public static class CommandConstants
  {
    public const string CreateDoc = "CREATE_DOC";
    public const string CreatePdf = "CREATE_PDF";
    public const string SearchDoc = "SEARCH_DOC";
    public const string GetTemplate = "GET_TEMPLATE";
    /// <summary>
    /// The value is SEND_EMAIL, not SEND_MAIL, so compare against the constant rather than the
    /// name.
    /// </summary>
    public const string SendMail = "SEND_EMAIL";
    public const string CreateMeeting = "CREATE_MEETING";
    public const string CreateEmail = "CREATE_EMAIL";
  }
}
