/*
 * A fluent builder for SQL searches. Each clause method and the Single and Multiple switches
 * return the concrete SqlSearchServiceBuilder, so the calls can chain in one expression. Build
 * ends the chain and yields an ISearchService, the same type the connected-objects builder
 * returns.
 */
using ZenviVio.SearchService.ServiceBuilders;
using System.Runtime.InteropServices;

namespace ZenviVio.SearchService.Abstractions
{
    [Guid("DC63CF1C-A91A-49DC-9583-E5A228FEF301")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ISqlSearchServiceBuilder
    {
        SqlSearchServiceBuilder Select(string selectColumns);
        SqlSearchServiceBuilder From(string selectFrom);
        SqlSearchServiceBuilder Where(string selectWhere);
        SqlSearchServiceBuilder OrderBy(string selectOrderBy);
        SqlSearchServiceBuilder Return(string returnColumn);
        SqlSearchServiceBuilder Single();
        SqlSearchServiceBuilder Multiple();
        ISearchService Build();
    }
}
