/*
 * Carries one ribbon button's settings between COM callers and RibbonTools. WriteButton stores
 * each property under an id made from ButtonType and the slot (GroupIndex - 1) * 4 +
 * PositionInGroup, so group 2, position 3 gives "Button7". WriteGroup overwrites GroupIndex first.
 */
using System.Runtime.InteropServices;

namespace ZenviVio.Utilities.RibbonElements
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6A3D8E21-4C7B-4F9A-9D15-2E8B7C6A5F41")]
    [ComSourceInterfaces(typeof(IWelralinRibbonButton))]
    public class RibbonButton : IWelralinRibbonButton, IComInterface
    {
        public string Name { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public int PositionInGroup { get; set; }
        public int GroupIndex { get; set; }
        public string Size { get; set; }
        public string ImageMso { get; set; }
        public string Label { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
        public string OnAction { get; set; }
        public RibbonButtonType ButtonType { get; set; }
        public bool SupressError { get; set; }
    }
}
