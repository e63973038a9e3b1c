/*
 * Chooses between the two search kinds. ConnectedObjects is 0, so it is the default value of this
 * enum.
 */
namespace ZenviVio.SearchService
{
    internal enum SearchServiceMode
    {
        ConnectedObjects,
        Sql
    }
}
