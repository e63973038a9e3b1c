using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JaltaRix;
using JaltaRix.GUI;

namespace Dorvalin.DocMan.GUI
{
    /// <summary>
    ///     Class representing the WelralinTaskPane User Control.
    ///     Implements UserControl, and can be COM-visible.
    ///     Implements the IDocManTaskPane interface.
    /// </summary>
    public partial class WelralinTaskPane : UserControl, IDocManTaskPane
    {
        #region Private methods

        /// <summary>
        /// Entering the title clears the warning look: the text goes back to black and the
        /// exclamation icon is hidden until input is checked again.
        /// </summary>
        private void txtTitle_Enter(object sender, EventArgs args)
        {
            ((TextBox) sender).ForeColor = Color.Black;
            pbExclamation.Visible        = false;
        }

        private void cmbClass_SelectedIndexChanged(object sender, EventArgs args)
        {
            // Any change of class counts as an answer, so the missing-class warning is dropped
            // without checking the new value.
            pbExclamationClass.Visible = false;
        }

        /// <summary>
        ///     Sets the combo tree.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void SetCombo_Click(ComboTree obj)
        {
            // The combo tree is brought in line with the class and format already chosen in the
            // current context.
            obj.SetSelected(_thisContext.ClassFormatSelected);
        }

        /// <summary>
        ///     Setups the sender fields.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void SetupSenderFields_Click(GroupBox obj)
        {
            // Reading Value assumes the installed flag has already been resolved; the group box
            // stays hidden when sender fields are not installed.
            obj.Visible = _isSenderFieldInstalled.Value;
        }

        /// <summary>
        ///     Sets the cmb class data source.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void SetCmbClass_Click(ComboBox obj)
        {
            // A copy of the class list is bound, so the combo box never holds the same list object
            // as the pane.
            obj.DataSource = new List<DocClass>(_docClasses);
        }

        /// <summary>
        ///     Setups the sender fields.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void SetupSenderFields_Click_1(GroupBox obj)
        {
            obj.Visible = _isSenderFieldInstalled.Value;
        }

        /// <summary>
        ///     Setups the sender fields.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void SetupSenderFields_Click_2(GroupBox obj)
        {
            obj.Visible = _isSenderFieldInstalled.Value;
        }

        /// <summary>
        ///     Sets the pnl mail mode location.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void SetPnlMailMode_Click(Panel obj)
        {
            // The panel is placed right under the title label, leaving room the height of the mail
            // mode panel in between.
            obj.Location = new Point(0, lblDocTitle.Location.Y + lblDocTitle.Height + pnlMailMode.Height);
        }

        #endregion
    }
}
