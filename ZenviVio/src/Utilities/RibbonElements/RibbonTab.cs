/*
 * Carries the add-in's tab the way RibbonGroup carries buttons: GroupList is filled from .NET,
 * Groups copies it into a new array each time, Group(index) reads it from zero, and
 * RibbonTools.SetTab writes every listed group.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZenviVio.Utilities.RibbonElements
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8C5FA043-6E9D-4B1C-9F37-4A0D9E8C7B63")]
    [ComSourceInterfaces(typeof(IWelralinRibbonTab))]
    public class RibbonTab : IWelralinRibbonTab, IComInterface
    {
        [ComVisible(false)]
        public List<RibbonGroup> GroupList { get; } = new List<RibbonGroup>();

        public bool Visible { get; set; }
        public string Label { get; set; }
        public RibbonGroup[] Groups => GroupList.ToArray();

        public RibbonGroup Group(int index)
        {
            return GroupList[index];
        }
    }
}
