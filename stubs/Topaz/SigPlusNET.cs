// Stand-in for the Topaz SigPlus signature pad control (a device that can't be had here): it keeps the settings and
// the signature string it is given and renders a blank signature field of the set image size in its colours.
// In encryption mode 2 the string it gives and takes is encrypted with the auto key; a string under another key loads
// as no signature. The pad: its driver is installed where its settings name the pad's port
// (HKCU\Software\Topaz Systems\SigPlus, value TabletComPort), and the pad is connected while that port (a path) exists.
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private const string Marker = "SIGPLUS:";
        private int _imageX = 500, _imageY = 150, _penWidth = 1;
        private string _sigString = string.Empty, _autoKey = string.Empty;
        private int _encryptionMode, _compressionMode, _tabletState, _justifyMode;
        private bool _collectingKey;

        public void ClearTablet() => _sigString = string.Empty;
        public void SetSigString(string sig) => _sigString = _encryptionMode == 2 ? Decrypt(sig ?? string.Empty) : sig ?? string.Empty;
        public string GetSigString() => _encryptionMode == 2 && _sigString.Length > 0 ? Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(Marker + _sigString))) : _sigString;
        public void SetSigCompressionMode(int mode) => _compressionMode = mode;
        public void SetEncryptionMode(int mode) => _encryptionMode = mode;
        public void AutoKeyStart() { _collectingKey = true; _autoKey = string.Empty; }
        public void SetAutoKeyData(string data) { if (_collectingKey) _autoKey += data; }
        public void AutoKeyFinish() => _collectingKey = false;
        public void SetTabletState(int state) => _tabletState = state;
        public void SetJustifyMode(int mode) => _justifyMode = mode;
        public void SetImageXSize(int x) => _imageX = x;
        public void SetImageYSize(int y) => _imageY = y;
        public void SetImagePenWidth(int width) => _penWidth = width;
        public void SetTranslateBitmapEnable(bool enable) { }
        public void SetAntiAliasEnable(bool enable) { }
        public void SetUseAmbientColors(bool use) { }

        public bool GetIsInstalled() => !string.IsNullOrEmpty(TabletComPort());
        public bool TabletConnectQuery() => GetIsInstalled() && File.Exists(TabletComPort());

        public Image GetSigImage()
        {
            var image = new Bitmap(_imageX, _imageY);
            using (var g = Graphics.FromImage(image)) g.Clear(BackColor);
            return image;
        }

        private static string TabletComPort() => Registry.GetValue(@"HKEY_CURRENT_USER\Software\Topaz Systems\SigPlus", "TabletComPort", null) as string;

        private string Decrypt(string sig)
        {
            try
            {
                string text = sig.Length == 0 ? string.Empty : Encoding.UTF8.GetString(Xor(Convert.FromBase64String(sig)));
                return text.StartsWith(Marker, StringComparison.Ordinal) ? text.Substring(Marker.Length) : string.Empty;
            }
            catch (FormatException) { return string.Empty; }
        }

        private byte[] Xor(byte[] data)
        {
            byte[] key;
            using (var sha = SHA256.Create()) key = sha.ComputeHash(Encoding.UTF8.GetBytes(_autoKey));
            for (int i = 0; i < data.Length; i++) data[i] ^= key[i % key.Length];
            return data;
        }
    }
}
