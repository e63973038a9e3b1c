/*
 * Dialog that looks up a document by number when the number field loses focus, then checks in a
 * new revision. A single NewRevisionCheckIn is kept for the dialog's life. Both steps run under
 * the busy cursor and turn any exception into error text shown in a message box. The three
 * check-in buttons differ only in the release and continue flags passed on.
 */
using System;
using System.Diagnostics;
using System.Windows;
using WelralinFndWPF.ViewHelpers;

namespace Telbera.CheckInNewRevisionWindow
{
    /// <summary>
    /// A new revision of a document: its number is looked up (revision, title), then the new revision is checked in
    /// and the dialog closes (checked in, released, or checked out again and opened to continue).
    /// </summary>
    public partial class NewRevisionDialog : Window
    {
        /// <summary>
        /// This one instance keeps the looked-up document between the lookup and the check-in.
        /// </summary>
        private readonly NewRevisionCheckIn _checkIn = new NewRevisionCheckIn();

        public NewRevisionDialog()
        {
            InitializeComponent();
        }

        private void TxtDocNumber_OnLostFocus(object sender, RoutedEventArgs e)
        {
            string error;
            UiMouseState.IsBusy = true;
            try
            {
                // A null return means success; otherwise it is the error text to show.
                error = _checkIn.LookUp(txtDocNumber.Text);
            }
            catch (Exception ex)
            {
                error = Properties.Resources.msgError + ": " + ex.Message;
            }
            finally
            {
                UiMouseState.IsBusy = false;
            }
            // On error both fields are cleared, so no revision or title from an earlier lookup
            // stays visible.
            txtRevision.Text = error == null ? _checkIn.Document.DocRevision : string.Empty;
            txtTitle.Text = error == null ? _checkIn.Title : string.Empty;
            if (error != null)
                MessageBox.Show(this, error, Title);
        }

        private void CheckInAndClose_OnClick(object sender, RoutedEventArgs e) => CheckIn(false, false);

        private void CheckInAndRelease_OnClick(object sender, RoutedEventArgs e) => CheckIn(true, false);

        private void CheckInAndContinue_OnClick(object sender, RoutedEventArgs e) => CheckIn(false, true);

        private void CheckIn(bool release, bool continueWork)
        {
            string error, localFile;
            UiMouseState.IsBusy = true;
            try
            {
                // An empty letter date is passed as DateTime.MinValue.
                error = _checkIn.CheckIn(txtNewRevision.Text, txtNewRevisionText.Text, txtSenderReceiver.Text, dtLetterDate.SelectedDate ?? DateTime.MinValue, release, continueWork, out localFile);
            }
            catch (Exception ex)
            {
                error = Properties.Resources.msgError + ": " + ex.Message;
                // localFile is set here because it is read after the try block.
                localFile = null;
            }
            finally
            {
                UiMouseState.IsBusy = false;
            }
            // On error the dialog stays open so the input can be corrected and the check-in
            // retried.
            if (error != null)
            {
                MessageBox.Show(this, error, Title);
                return;
            }
            // When the check-in returns a local file path, the file is opened with its associated
            // program before the dialog closes.
            if (localFile != null)
                Process.Start(localFile);
            Close();
        }
    }
}
