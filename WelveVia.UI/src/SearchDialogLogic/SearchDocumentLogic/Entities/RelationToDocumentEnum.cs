/*
 * Defines two relation choices, Involved and Any, as a plain enum whose values are 0 and 1.
 */
namespace WelveVia.UI.SearchDialogLogic.SearchDocumentLogic.Entities
{
    public enum RelationToDocumentEnum
    {
        Involved,
        Any
    }
}
