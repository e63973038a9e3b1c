/*
 * Top of the ribbon tree: a tab with visibility and a label, whose groups come as a get-only
 * RibbonGroup array or one at a time through Group(index).
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.Utilities.RibbonElements
{
    public interface IWelralinRibbonTab : IComInterface
    {
        [DispId(0)]
        bool Visible { get; set; }

        [DispId(1)]
        string Label { get; set; }

        [DispId(2)]
        RibbonGroup[] Groups { get; }

        [DispId(3)]
        RibbonGroup Group(int index); 
    }
}
