/*
 * Declares ribbon control for COM callers. Whole tabs, groups and buttons are set from RibbonTab,
 * RibbonGroup and RibbonButton objects, while most other calls change one attribute of a tab,
 * group or button picked by its name string. The per-button setters mirror IWelralinRibbonButton,
 * covering enabled and visible state, image, tips, size, action, label, type and error
 * suppression. ActivateTab and ClearRibbon take no argument.
 */
using Welralin.Fnd.Base;
using ZenviVio.Utilities.RibbonElements;
using System.Runtime.InteropServices;

namespace ZenviVio.Utilities
{
    public interface IRibbonTools : IComInterface
    {
        [DispId(0)]
        ResultHolder Result { get; }

        [DispId(1)]
        void SetButton(RibbonButton button);

        [DispId(2)]
        void SetGroup(RibbonGroup group);

        [DispId(3)]
        void SetTab(RibbonTab ribbonTab);

        [DispId(4)]
        void HideTab(string name);

        [DispId(5)]
        void ShowTab(string name);

        [DispId(6)]
        void ClearRibbon();

        /// <summary>
        /// GroupVisibility and GroupLabel correspond to the Visible and Label members of
        /// IWelralinRibbonGroup.
        /// </summary>
        [DispId(7)]
        void GroupVisibility(string name, bool show);

        [DispId(8)]
        void RemoveGroup(string name);

        [DispId(9)]
        void GroupLabel(string name, string label);

        [DispId(10)]
        void RemoveButton(string buttonName);

        [DispId(11)]
        void ButtonEnabled(string buttonName, bool enabled);

        [DispId(12)]
        void ButtonVisible(string buttonName, bool visible);

        [DispId(13)]
        void ButtonImage(string buttonName, string imageMsoName);

        [DispId(14)]
        void ButtonScreentip(string buttonName, string text);

        [DispId(15)]
        void ButtonSupertip(string buttonName, string text);

        /// <summary>
        /// Size is a plain string here and in IWelralinRibbonButton, while ButtonType uses the
        /// RibbonButtonType enum.
        /// </summary>
        [DispId(16)]
        void ButtonSize(string buttonName, string size);

        [DispId(17)]
        void ButtonAction(string buttonName, string action);

        [DispId(18)]
        void ButtonLabel(string buttonName, string label);

        [DispId(19)]
        void ButtonType(string buttonName, RibbonButtonType buttonType);

        [DispId(20)]
        void ActivateTab();

        [DispId(21)]
        void ButtonSupressError(string buttonName, bool supress);
    }
}
