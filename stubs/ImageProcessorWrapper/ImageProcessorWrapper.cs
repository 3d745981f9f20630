// Stand-in for the native image processing library: a PhotoImage holds pixels, Compress encodes
// them as JPEG with System.Drawing, and the export image is made at the size Init was given.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ImageProcessorWrapper
{
    public class PhotoImage
    {
        private readonly Bitmap _pixels;
        private byte[] _jpegData;

        public PhotoImage(Bitmap pixels)
        {
            _pixels = pixels;
        }

        public int GetWidth()
        {
            return _pixels.Width;
        }

        public int GetHeight()
        {
            return _pixels.Height;
        }

        public bool Compress()
        {
            using (var stream = new MemoryStream())
            {
                _pixels.Save(stream, ImageFormat.Jpeg);
                _jpegData = stream.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Null until Compress has run.
        /// </summary>
        public byte[] GetJpegData()
        {
            return _jpegData;
        }

        internal Bitmap Pixels
        {
            get { return _pixels; }
        }
    }

    public class ExportImageMakerWrapper
    {
        private Size _size;

        public bool Init(int width, int height, bool option)
        {
            _size = new Size(width, height);
            return width > 0 && height > 0;
        }

        public PhotoImage MakeExportImage(PhotoImage image, bool option)
        {
            return new PhotoImage(new Bitmap(image.Pixels, _size));
        }
    }
}
