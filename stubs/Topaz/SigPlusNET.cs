// Stand-in for the Topaz SigPlus signature pad control (a device that can't be had here): it keeps the settings and
// the signature string it is given and renders a blank signature field of the set image size in its colours.
using System.Drawing;
using System.Windows.Forms;

namespace Topaz
{
    public class SigPlusNET : Control
    {
        private int _imageX = 500, _imageY = 150, _penWidth = 1;
        private string _sigString = string.Empty, _autoKey = string.Empty;
        private int _encryptionMode, _compressionMode, _tabletState, _justifyMode;
        private bool _collectingKey;

        public void ClearTablet() => _sigString = string.Empty;
        public void SetSigString(string sig) => _sigString = sig ?? string.Empty;
        public string GetSigString() => _sigString;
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

        public Image GetSigImage()
        {
            var image = new Bitmap(_imageX, _imageY);
            using (var g = Graphics.FromImage(image)) g.Clear(BackColor);
            return image;
        }
    }
}
