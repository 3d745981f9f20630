/*
 * Static WPF helpers that load a cursor or an image from pack resources, read an image file fully
 * into memory, save a bitmap as PNG, detect designer mode and record a start time. The image
 * helpers catch exceptions and return null or false instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Input;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Interop;


namespace Common.Utils
{
    public class Utils
    {
        public static Cursor CreateCursorFromResource(string assembly, string resourcePath)
        {
            // The pack URI names the given assembly and the path inside it; a null stream info
            // yields a null cursor.
            var info = Application.GetResourceStream(new Uri("pack://application:,,,/" + assembly + ";component/" + resourcePath));
            if(info == null) return null;
            return new Cursor(info.Stream);
        }

        private static Dictionary<string, TimeSpan> _timesDictionary = new Dictionary<string, TimeSpan>();
        static long _startTime = 0;

        public static void StartTime(bool clearValue = true)
        {
            // The start is recorded in DateTime ticks; passing false keeps earlier entries in the
            // dictionary.
            _startTime = DateTime.Now.Ticks;

            if(!clearValue)
                return;

            lock (_timesDictionary)
            {
               _timesDictionary.Clear();
            }
        }

        public static void MeasureTime(string strName)
        {
            // Nothing for the moment
        }

        public static bool IsDesignMode()
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public static BitmapImage LoadImage(string strFilePath)
        {
            BitmapImage bi = new BitmapImage();
            try
            {
                // With OnLoad caching the whole image is decoded during EndInit, so the file and
                // the memory stream are no longer needed once the bitmap exists.
                byte[] imageData = File.ReadAllBytes(strFilePath);
                using (var imgMemoryStream = new MemoryStream(imageData))
                {
                    bi.BeginInit();
                    bi.StreamSource = imgMemoryStream;
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    imgMemoryStream.Position = 0;
                }
                imageData = null;
            }
            catch
            {
                // Any failure, such as a missing file or undecodable data, yields null.
                bi = null;
            }
            return bi;
        }

        public static BitmapImage LoadResourceImage(string resourcePath)
        {
            try
            {
                // The resource path is always resolved inside the ImageBox assembly.
                return new BitmapImage(new Uri("pack://application:,,,/ImageBox;component/" + resourcePath));
            }
            catch
            {
                return null;
            }
        }

        public static bool SavePNGImage(BitmapSource image, string strFilePath)
        {
            try
            {
                // A null image returns false before any file is created.
                if(image == null) return false;

                PngBitmapEncoder encoder = new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(image));
                // FileMode.Create overwrites an existing file; any I/O or encoding exception
                // returns false.
                using(var stream = new FileStream(strFilePath, System.IO.FileMode.Create))
                {
                    encoder.Save(stream);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
