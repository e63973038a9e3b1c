/*
 * Builds a search service preset to connected-objects mode.
 */
#region

using ZenviVio.SearchService.Abstractions;
using System.Runtime.InteropServices;

#endregion

namespace ZenviVio.SearchService.ServiceBuilders
{
  [Guid("85661BD5-E8AC-45DD-BFD6-6302FD560BD4")]
  [ClassInterface(ClassInterfaceType.None)]
  public class ConnectedObjectsSearchServiceBuilder : IConnectedObjectsSearchServiceBuilder
  {
    readonly SearchService _searchServiceInstance = new SearchService();
    public ISearchService Build()
    {
      // Build returns the same instance each time and only resets its Mode.
      _searchServiceInstance.Mode = SearchServiceMode.ConnectedObjects;

      return _searchServiceInstance;
    }
  }
}
