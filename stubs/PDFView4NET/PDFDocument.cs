// Stand-in for O2S PDFView4NET (commercial PDF renderer, not served): loads a PDF file, counts its
// pages from the page objects, and renders each page as a blank white A4 image at the asked resolution.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace O2S.Components.PDFView4NET
{
    public class PDFDocument
    {
        public string SerialNumber { get; set; }
        public List<PDFPage> Pages { get; } = new List<PDFPage>();
        public int PageCount => Pages.Count;

        public void Load(string fileName)
        {
            var text = Encoding.ASCII.GetString(File.ReadAllBytes(fileName));
            Pages.Clear();
            foreach (Match _ in Regex.Matches(text, @"/Type\s*/Page(?!s)")) Pages.Add(new PDFPage());
        }

        public void Close() => Pages.Clear();
    }

    public class PDFPage
    {
        public Stream ConvertToImage(int dpiX, int dpiY, WPF.Utils.PDFOutputImageFormat format)
        {
            using (var bmp = new Bitmap(dpiX * 827 / 100, dpiY * 1169 / 100))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                return ms;
            }
        }
    }
}

namespace O2S.Components.PDFView4NET.WPF.Utils
{
    public enum PDFOutputImageFormat { PNG }
}
