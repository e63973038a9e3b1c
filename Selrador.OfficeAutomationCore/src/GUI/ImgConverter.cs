using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>Turns the ribbon's images into pictures for Office; derives from AxHost only for its protected helper.</summary>
    public class ImgConverter : AxHost
    {
        private ImgConverter() : base(null)
        {
        }

        public static IPictureDisp Convert(Image image)
        {
            return (IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}
