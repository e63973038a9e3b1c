/*
 * Describes one ribbon button as a read-write COM record. It holds the name, visibility and
 * enabled state, its placement through PositionInGroup and GroupIndex, and its size, image, label,
 * tips, action, type and error suppression. IRibbonTools has a name-keyed setter for most of these
 * properties and takes the whole record in SetButton.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.Utilities.RibbonElements
{
    public interface IWelralinRibbonButton : IComInterface
    {
        [DispId(0)]
        string Name { get; set; }

        [DispId(1)]
        bool Visible { get; set; }

        [DispId(2)]
        bool Enabled { get; set; }

        [DispId(3)]
        int PositionInGroup { get; set; }

        [DispId(4)]
        int GroupIndex { get; set; }

        [DispId(5)]
        string Size { get; set; }

        [DispId(6)]
        string ImageMso { get; set; }

        [DispId(7)]
        string Label { get; set; }

        [DispId(8)]
        string ScreenTip { get; set; }

        [DispId(9)]
        string SuperTip { get; set; }

        [DispId(10)]
        string OnAction { get; set; }

        [DispId(11)]
        RibbonButtonType ButtonType { get; set; }

        [DispId(12)]
        bool SupressError { get; set; }
    }
}
