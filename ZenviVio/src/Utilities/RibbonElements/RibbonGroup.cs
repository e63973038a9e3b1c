/*
 * Carries one ribbon group: .NET code fills ButtonList, which COM does not see, while COM reads
 * Buttons, a new array copied on every access, or Button(index), a zero-based list lookup that
 * throws when out of range.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZenviVio.Utilities.RibbonElements
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("7B4E9F32-5D8C-4A0B-8E26-3F9C8D7B6A52")]
    [ComSourceInterfaces(typeof(IWelralinRibbonGroup))]
    public class RibbonGroup : IWelralinRibbonGroup, IComInterface
    {
        [ComVisible(false)]
        public List<RibbonButton> ButtonList { get; } = new List<RibbonButton>();

        public bool Visible { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public int Index { get; set; }
        public RibbonButton[] Buttons => ButtonList.ToArray();

        public RibbonButton Button(int index)
        {
            return ButtonList[index];
        }
    }
}
