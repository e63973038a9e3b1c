/*
 * Describes a ribbon group with visibility, name, label and index. It exposes its buttons both as
 * a get-only RibbonButton array and one at a time through Button(index).
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.Utilities.RibbonElements
{
    public interface IWelralinRibbonGroup : IComInterface
    {
        [DispId(0)]
        bool Visible { get; set; }

        [DispId(1)]
        string Name { get; set; }

        [DispId(2)]
        string Label { get; set; }

        [DispId(3)]
        int Index { get; set; }

        [DispId(4)]
        RibbonButton[] Buttons { get; }

        [DispId(5)]
        RibbonButton Button(int index);
    }
}
