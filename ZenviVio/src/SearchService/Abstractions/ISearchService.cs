/*
 * The search operations that both builders hand out: Search, CloseAllRunningDialogs, and
 * SetTargetCell, which takes an Excel Range and returns a SearchService object rather than void.
 */
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

namespace ZenviVio.SearchService.Abstractions
{
    [Guid("9A7C2DBD-6002-4CB0-B26C-956137E63E80")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ISearchService
    {
        [DispId(0)]
        void Search();
        [DispId(1)]
        SearchService SetTargetCell(Range targetCellRange);
        [DispId(2)]
        void CloseAllRunningDialogs();
    }
}
