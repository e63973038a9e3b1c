using System.Drawing;
using System.IO;
using Welralin.Fnd.Office;

namespace JaltaRix
{
    /// <summary>
    /// Class used when calling the database to fetch MediaLibrary data. 
    /// Is used as an empty base class and loaded to fill with values that we want to output. 
    /// </summary>
    public class MediaLibraryItem
    {
        public int ItemId { get; set; }
        public int ScaledWidth { get; set; }
        public int ScaledHeight { get; set; }
        public int BlobSize { get; set; }
        
        public byte[] ImageBytes { get; set; }
        public string DisplayText { get; set; }
        public string FileFormat { get; set; }
        public string ClobText { get; set; }
        public bool IsThumbnail { get; set; }

        /// <summary>
        /// Returns null when there are no bytes. The stream stays open because an image made by
        /// Image.FromStream needs its stream for as long as the image is used.
        /// </summary>
        public Image GetImage()
        {
            if (ImageBytes == null) return null;
            var stream = new MemoryStream(ImageBytes);
            stream.Write(ImageBytes, 0, ImageBytes.Length);
            // Write leaves the position at the end, so without the rewind nothing would be read.
            stream.Position = 0;
            return Image.FromStream(stream);
        }
        /// <summary>
        /// Takes a unique temp name and deletes the empty file that call creates. Only the name
        /// with a .png extension is returned; no file exists at that path.
        /// </summary>
        public string GetTempFileName()
        {
            var fn = Path.GetTempFileName();
            File.Delete(fn);
            return Path.ChangeExtension(fn, "png");
        }
    }
}
