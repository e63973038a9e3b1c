/*
 * Configures one SearchService for SQL mode through chained calls: each method assigns one
 * property on the held instance and returns the builder, and Build sets Mode to Sql and returns
 * that instance. Repeated Build calls return the same object, so changes made later through the
 * builder reach services already handed out. The class is exposed to COM under a fixed GUID.
 */
#region

using ZenviVio.SearchService.Abstractions;
using System.Runtime.InteropServices;
using System.Windows.Controls;

#endregion

namespace ZenviVio.SearchService.ServiceBuilders
{
  [ComVisible(true)]
  [Guid("7A44190A-4D3F-45CD-BB85-BDC7AFD48C53")]
  [ClassInterface(ClassInterfaceType.None)]
  public class SqlSearchServiceBuilder : ISqlSearchServiceBuilder
  {
    readonly SearchService _searchServiceInstance = new SearchService();

    #region Implementation of ISearchServiceBuilder

    public ISearchService Build()
    {
      _searchServiceInstance.Mode = SearchServiceMode.Sql;

      return _searchServiceInstance;
    }

    #endregion

    #region Implementation of ISqlSearchServiceBuilder

    public SqlSearchServiceBuilder Select(string selectColumns)
    {
      _searchServiceInstance.Columns = selectColumns;

      return this;
    }

    public SqlSearchServiceBuilder From(string selectFrom)
    {
      _searchServiceInstance.From = selectFrom;

      return this;
    }

    public SqlSearchServiceBuilder Where(string selectWhere)
    {
      _searchServiceInstance.Where = selectWhere;

      return this;
    }

    public SqlSearchServiceBuilder OrderBy(string selectOrderBy)
    {
      _searchServiceInstance.OrderBy = selectOrderBy;

      return this;
    }

    public SqlSearchServiceBuilder Return(string returnColumn)
    {
      _searchServiceInstance.ResultColumn = returnColumn;

      return this;
    }

    /// <summary>
    /// Single and Multiple overwrite the same property, so whichever is called last wins.
    /// </summary>
    public SqlSearchServiceBuilder Single()
    {
      _searchServiceInstance.SelectionMode = SelectionMode.Single;

      return this;
    }

    public SqlSearchServiceBuilder Multiple()
    {
      _searchServiceInstance.SelectionMode = SelectionMode.Multiple;

      return this;
    }

    #endregion
  }
}
