using System;
using System.Windows;
using MessageBoxIcon = WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon;
using WelralinDialog = WelralinFndWPF.Controls.WelralinDialog;

namespace JaltaRix
{
    /// <summary>
    /// Message boxes of the Office add-ins; they hand on to the product's WelralinDialog. Details, when given,
    /// are shown under the message; a regKey remembers the answer of a "don't ask again" box.
    /// </summary>
    public class OfficeDialog
    {
        public OfficeDialog()
        {
        }

        public static MessageBoxResult ShowMessage(string message, object owner = null, MessageBoxButton button = MessageBoxButton.OK,
            string additionalText = null, string details = null, MessageBoxIcon icon = MessageBoxIcon.Information,
            string regKey = null, bool topMost = false, string checkBoxText = null)
        {
            string text = string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + Environment.NewLine + details;
            return WelralinDialog.ShowMessage(text, null, button, additionalText, icon, regKey);
        }

        /// <summary>The same box over an owner window, with a caption.</summary>
        public static MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton button, Window ownerWindow,
            string details = null, MessageBoxIcon icon = MessageBoxIcon.Information, string regKey = null, bool topMost = false, string checkBoxText = null)
        {
            string text = string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + Environment.NewLine + details;
            return WelralinDialog.ShowMessage(text, caption, button, null, icon, regKey, ownerWindow: ownerWindow, topmost: topMost);
        }

        /// <summary>The same box for callers that name the icon "MessageIcon".</summary>
        public static MessageBoxResult ShowMessage(string message, MessageBoxIcon MessageIcon) => ShowMessage(message, icon: MessageIcon);

        /// <summary>The same box for callers that name the buttons "buttons".</summary>
        public static MessageBoxResult ShowMessage(string message, MessageBoxButton buttons, MessageBoxIcon icon = MessageBoxIcon.Information,
            string regKey = null, string checkBoxText = null) => ShowMessage(message, null, buttons, icon: icon, regKey: regKey, checkBoxText: checkBoxText);

        public static void ShowError(string message) => ShowMessage(message, icon: MessageBoxIcon.Error);
        public static void ShowInfo(string message) => ShowMessage(message, icon: MessageBoxIcon.Information);
        public static void ShowWarning(string message) => ShowMessage(message, icon: MessageBoxIcon.Warning);
        public static MessageBoxResult ShowQuestion(string message) => ShowMessage(message, null, MessageBoxButton.YesNo, icon: MessageBoxIcon.Question);
    }
}
