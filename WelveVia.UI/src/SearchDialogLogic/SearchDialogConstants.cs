/*
 * Holds a single shared page size of 500 items.
 */
namespace WelveVia.UI.SearchDialogLogic
{
    public class SearchDialogConstants
    {
        public const int AsyncCollectionPageSize = 500;
    }
}
