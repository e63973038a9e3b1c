using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using JaltaRix.Properties;
using Topaz;

namespace JaltaRix
{
    public static class SignatureManager
    {
        public const int SignatureWidth = 500;
        public const int SignatureHeight = 150;
        public const float FontSize = 80.0f;
        public const string SignFontName = "Microsoft Sans Serif";
        /// <summary>
        /// Used as the key for signatures without the encrypted marker, and whenever the key dialog
        /// is not confirmed.
        /// </summary>
        public const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Prefix marking an encrypted signature string. It is matched case-insensitively.
        /// </summary>
        private const string EncryptedText = "#Encrypted";

        /// <summary>
        /// Creates a signature image with the specified user name or with the text "SIGNATURE FIELD".
        /// </summary>
        /// <param name="userName">Optional user name.</param>
        public static Image CreateSignatureImage(string userName = null)
        {
            SizeF size;
            float sFontSize;
            return CreateSignatureImage(out size, out sFontSize, userName);
        }

        /// <summary>
        /// Creates a signature image with the specified user name or with the text "SIGNATURE FIELD".
        /// </summary>
        /// <param name="userName">Optional user name.</param>
        /// <param name="size">Measured size of the last drawn text.</param>
        /// <param name="fontSize">Font size of the last drawn text.</param>
        public static Image CreateSignatureImage(out SizeF size, out float fontSize, string userName = null)
        {
            var signImage = new Bitmap(SignatureWidth, SignatureHeight, PixelFormat.Format32bppPArgb);
            fontSize = FontSize;
            var font = new Font(SignFontName, fontSize);
            using (var graphics = Graphics.FromImage(signImage))
            {
                // Set the image background as transparent.
                graphics.Clear(Color.Transparent);

                // Measure if the font fits the area if not decrease it. This won't affect the date area.
                size = graphics.MeasureString(userName, font);
                // Only the width is checked. A name measuring 1000 px at 80 pt becomes 80 / (1000
                // / 500) = 40 pt.
                if (size.Width > signImage.Width)
                {
                    fontSize = fontSize / (size.Width / signImage.Width);
                    font.Dispose();
                    font = new Font(SignFontName, fontSize);
                }

                // First draw the user name.
                graphics.DrawString(userName, font, new SolidBrush(Color.Black), 0, 0);

                // Then draw the date text.
                var date = !string.IsNullOrEmpty(userName) ? string.Format(Resources.signElectronicallySigned_Text, DateTime.Now.ToShortDateString()) : Resources.signElectronicallySigned_Field;
                // Without a name, the caption may use only two thirds of the width: 500 * 2 / 3 =
                // 333 px in integer arithmetic.
                var width = !string.IsNullOrEmpty(userName) ? signImage.Width : signImage.Width * 2 / 3;
                // The date line starts at one third of the name font, for example 80 pt → about
                // 26.7 pt, before any further shrinking.
                fontSize = fontSize / 3;
                font.Dispose();
                font = new Font(SignFontName, fontSize);
                size = graphics.MeasureString(date, font);
                if (size.Width > width)
                {
                    fontSize = fontSize / (size.Width / width);
                    font.Dispose();
                    font = new Font(SignFontName, fontSize);
                    size = graphics.MeasureString(date, font);
                }
                // Centred horizontally and placed 1 px above the bottom edge, using the size from
                // the last measurement.
                graphics.DrawString(date, font, new SolidBrush(Color.Black), (signImage.Width - size.Width) / 2, signImage.Height - size.Height - 1);

                if (string.IsNullOrEmpty(userName))
                {
                    var dashValues = new[] { (float)(8.0), (float)(2.0), (float)(8.0), (float)(2.0) };
                    var blackPen = new Pen(Color.Black, 2) { DashPattern = dashValues };

                    // Only for the empty field: a dashed line (8 on, 2 off) drawn 8 px above the
                    // caption.
                    var bottom = signImage.Height - (int)(size.Height) - 8;
                    graphics.DrawLine(blackPen, new Point(0, bottom), new Point(signImage.Width, bottom));
                }
            }
            font.Dispose();
            return signImage;
        }

        /// <summary>
        /// Creates a signature image using the SigPlusNet activex component. The bitmap is suitable for the reports generation on Word and Excel.
        /// </summary>
        /// <param name="sigString"></param>
        /// <param name="encryptionKey"></param>
        public static Image CreateSignatureImage(string sigString, string encryptionKey)
        {
            // The tablet is cleared and the key and settings are applied before the signature
            // string is loaded, so the string is read with them.
            using (var sigPlus = new SigPlusNET())
            {
                sigPlus.ClearTablet();

                sigPlus.SetSigSettings(encryptionKey);

                sigPlus.SetSigString(sigString);

                sigPlus.BackColor = Color.White;
                sigPlus.ForeColor = Color.DarkBlue;
                sigPlus.SetTranslateBitmapEnable(true);
                sigPlus.SetAntiAliasEnable(true);
                sigPlus.SetUseAmbientColors(true);

                // A copy is taken, so the returned bitmap does not depend on the control disposed
                // at the end of the using block.
                var signImage = new Bitmap(sigPlus.GetSigImage());
                // The white background is made transparent so the signature can sit over report
                // content.
                signImage.MakeTransparent(sigPlus.BackColor);
                return signImage;
            }
        }

        /// <summary>
        /// Sets the SigPlusNET activex to display smooth white sign fields.
        /// </summary>
        /// <param name="sigPlus"></param>
        /// <param name="encryptionKey"></param>
        public static void SetSigSettings(this SigPlusNET sigPlus, string encryptionKey)
        {
            // The key is loaded between AutoKeyStart and AutoKeyFinish while the encryption mode
            // is 0. Mode 2 is set only after that.
            sigPlus.SetSigCompressionMode(1);
            sigPlus.SetEncryptionMode(0);
            sigPlus.AutoKeyStart();
            sigPlus.SetAutoKeyData(encryptionKey);
            sigPlus.AutoKeyFinish();
            sigPlus.SetEncryptionMode(2);

            sigPlus.SetTabletState(0);
            sigPlus.SetJustifyMode(5);
            // The rendered image size matches the drawn signature area, 500 x 150.
            sigPlus.SetImageXSize(SignatureWidth);
            sigPlus.SetImageYSize(SignatureHeight);
            sigPlus.SetImagePenWidth(8);
        }

        /// <summary>
        /// Get the image that contains the signature. If the signature is encrypted then a pop up to insert the key shows up.
        /// </summary>
        /// <param name="sigString"></param>
        public static Image GetSignatureImage(string sigString)
        {
            // The marker is removed before decoding. The returned flag decides whether the key
            // dialog is shown.
            var encrypted = RemoveEncryptedText(ref sigString);

            var data = EncryptionKey;
            if (encrypted)
            {
                using (var frm = new FrmEncryptionKey())
                {
                    // The dialog's owner is the host application's window when its API is
                    // available, otherwise this process's main window.
                    using (var win = new Win32Window(Globals.Instance.ApplicationApi != null ? Globals.Instance.ApplicationApi.GetWindowHandle() : Process.GetCurrentProcess().MainWindowHandle))
                    {
                        if (frm.ShowDialog(win) == DialogResult.OK)
                        {
                            // A cancelled dialog keeps the default EncryptionKey.
                            data = frm.EncryptionKey;
                        }
                    }
                }
            }

            // An empty string, including one left after stripping the marker, produces the blank
            // "signature field" image.
            var signImage = (Bitmap) (string.IsNullOrEmpty(sigString) ? CreateSignatureImage() : CreateSignatureImage(sigString, data));
            signImage?.MakeTransparent();
            return signImage;
        }

        /// <summary>
        /// Get the image that contains the signature. If the signature is encrypted then a pop up to insert the key shows up.
        /// </summary>
        /// <param name="signatureData"></param>
        public static byte[] GetSignatureImageData(byte[] signatureData)
        {
            byte[] tmpBytes = null;
            if (signatureData != null)
            {
                // The bytes are decoded with the system ANSI code page. The result is PNG bytes,
                // or null for null input.
                var signatureImage = GetSignatureImage(Encoding.Default.GetString(signatureData));
                if (signatureImage != null)
                {
                    using (var ms = new MemoryStream())
                    {
                        signatureImage.Save(ms, ImageFormat.Png);
                        tmpBytes = ms.ToArray();
                    }
                }
            }
            return tmpBytes;
        }

        /// <summary>
        /// Checks if the signature is encrypted and removes the encrypted text if so.
        /// </summary>
        /// <param name="sigString"></param>
        private static bool RemoveEncryptedText(ref string sigString)
        {
            var encrypted = sigString.StartsWith(EncryptedText, StringComparison.OrdinalIgnoreCase);
            if (encrypted)
            {
                sigString = sigString.Remove(0, EncryptedText.Length);
            }
            return encrypted;
        }
    }
}
