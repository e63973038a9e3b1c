/*
 * A dispatch-only COM builder whose one Build call yields an ISearchService for the
 * connected-objects search mode.
 */
using System.Runtime.InteropServices;

namespace ZenviVio.SearchService.Abstractions
{
    [Guid("36A35FC6-7EF2-409D-9E58-770132AD6CBF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface IConnectedObjectsSearchServiceBuilder
    {
        ISearchService Build();
    }
}
