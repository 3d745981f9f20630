/*
 * Saves each captured frame as a JPEG into a per-session folder named after the start time, under
 * a save path read from an XML settings file in the app data folder. The constructor reads the
 * settings, deletes the oldest session folders to stay within a size limit, and picks the new
 * folder; any failure there leaves the path null, so later saves do nothing. SaveTemporaryImage
 * names each image from counters driven by HDRFrames and MultifocusFrames, then converts,
 * compresses and writes it on a background task, swallowing errors.
 */
using System.Windows;
using System.IO;
using System.Threading.Tasks;
using ImageProcessorWrapper;
using Common.Settings;
using System.Xml.Linq;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Camera
{
    public class IntermediateImageSaver
    {
        /// <summary>
        /// Position counters used by PrepareImageName: the HDR step within a bracket, the focus
        /// step within a stack, the output frame, and the number of completed brackets or stacks.
        /// </summary>
        private int _currentSavedHDRImage;
        private int _currentSavedFocusImage;
        private int _currentSavedFrame;
        private int _totalSavedImages;

        /// <summary>
        /// Null when saving is disabled; the folder itself is created on first use by
        /// PrepareImageName.
        /// </summary>
        private string _pathToSaveIntermediateImages;

        private ExportImageMakerWrapper _exportImageMaker;

        private const string SETTINGS_FILE = "IntermediateDataSettings.xml";

        public IntermediateImageSaver(ISettingsViewModel settings)
        {
            try
            {
                PrepareDataSaving(settings);
            }
            catch (Exception)
            {
                // A missing settings file, a missing element or a failed folder deletion all end
                // here and disable saving.
                _pathToSaveIntermediateImages = null;
            }
            _currentSavedFocusImage = 0;
            _currentSavedHDRImage = 0;
            _currentSavedFrame = 0;
            _totalSavedImages = 0;
            _exportImageMaker = new ExportImageMakerWrapper();
        }

        /// <summary>
        /// Read on every PrepareImageName call; a value of 1 or less means no bracketing on that
        /// axis.
        /// </summary>
        public int MultifocusFrames { get; set; }

        public int HDRFrames { get; set; }        

        /// <summary>
        /// Sums file lengths recursively; any enumeration error yields 0 for the whole folder
        /// rather than a partial sum, so that folder counts nothing toward the limit.
        /// </summary>
        private long GetFolderSize(string folderPath)
        {
            DirectoryInfo di = new DirectoryInfo(folderPath);
            try
            {
                long size = 0;
                foreach (FileInfo fi in di.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    size += fi.Length;
                }
                return size;
            }
            catch (Exception)
            {

            }
            return 0;
        }

        /// <summary>
        /// Takes the first child of the Settings root with the given name; First throws if none
        /// matches, which the constructor catches.
        /// </summary>
        private string GetParam(XDocument xdoc, string paramName)
        {
            return xdoc.Element("Settings").Elements().First(x => x.Name == paramName).Value;
        }

        private void PrepareDataSaving(ISettingsViewModel settings)
        {
            string savePath;

            int minCount = 5;
            double maxGBCount = 1;

            XDocument xDoc = XDocument.Load(Path.Combine(settings.AppDataFolder, SETTINGS_FILE));

            savePath = GetParam(xDoc, "SavePath");
            int buf;
            // The limit is parsed as a whole number of gigabytes; unparsable text keeps the
            // defaults of 1 GB and 5 folders.
            if (int.TryParse(GetParam(xDoc, "MaxSizeInGB"), out buf))
            {
                maxGBCount = buf;
            }
            if (int.TryParse(GetParam(xDoc, "MinMoviesCount"), out buf))
            {
                minCount = buf;
            }
            _pathToSaveIntermediateImages = null;
            // Because the parsed value is an integer, this resets a zero or negative limit to 1
            // GB.
            if (maxGBCount <= 0.1)
            {
                maxGBCount = 1;
            }
            if (minCount < 1)
            {
                minCount = 1;
            }


            List<string> folders = new List<string>();
            List<long> foldersSize = new List<long>();
            long sum = 0;
            // A missing save root leaves the path null, so no images are saved; the root is not
            // created here.
            if (!Directory.Exists(savePath))
            {
                return;
            }
            // Session folder names sort in time order, so the oldest come first.
            foreach (var dir in Directory.GetDirectories(savePath).OrderBy(d => d))
            {
                folders.Add(dir);
                long size = GetFolderSize(dir);
                foldersSize.Add(size);
                sum += size;
            }
            int eraseIndex;
            // Deletes the oldest folders, starting at index 0, while more than minCount remain and
            // the total exceeds the limit. Example: 7 folders, minCount 5, a 1 GB limit and 3 GB
            // in total remove at most the first two.
            for (eraseIndex = folders.Count; eraseIndex > minCount && sum > maxGBCount * 1024 * 1024 * 1024; --eraseIndex)
            {
                Directory.Delete(folders[folders.Count - eraseIndex], true);
                sum -= foldersSize[folders.Count - eraseIndex];
            }

            // Fields after the year are zero-padded to two digits so names sort chronologically as
            // plain strings, which the ordering above relies on.
            DateTime now = DateTime.Now;
            string folderNameTime = string.Format("{0}-{1:D2}-{2:D2}-{3:D2}-{4:D2}-{5:D2}", now.Year,
                now.Month, now.Day, now.Hour, now.Minute, now.Second);
            _pathToSaveIntermediateImages = Path.Combine(savePath, folderNameTime);
        }

        /// <summary>
        /// Returns the next file name and advances the counters, capturing the number triple before
        /// advancing. With HDRFrames 3 and MultifocusFrames 2, calls give hdr 0,1,2 at focus 0,
        /// then hdr 2,1,0 at focus 1, after which frame 1 begins.
        /// </summary>
        private string PrepareImageName()
        {
            if (string.IsNullOrEmpty(_pathToSaveIntermediateImages))
            {
                return null;
            }
            Directory.CreateDirectory(_pathToSaveIntermediateImages);
            int frameNumber = _currentSavedFrame;
            int fokusImageNumber = _currentSavedFocusImage;
            int hdrImageNumber = 0;

            if (HDRFrames > 1)
            {
                hdrImageNumber = _currentSavedHDRImage++;
                if (_totalSavedImages % 2 == 1)
                {
                    hdrImageNumber = HDRFrames - hdrImageNumber - 1;
                }
                if (_currentSavedHDRImage == HDRFrames)
                {
                    _currentSavedHDRImage = 0;
                    if (MultifocusFrames <= 1)
                    {
                        ++_totalSavedImages;
                        ++_currentSavedFrame;
                    }
                    else
                    {
                        ++_totalSavedImages;
                        ++_currentSavedFocusImage;
                        if (_currentSavedFocusImage == MultifocusFrames)
                        {
                            _currentSavedFocusImage = 0;
                            ++_currentSavedFrame;
                        }
                    }
                }
            }
            else if (MultifocusFrames > 1) //focus bracketing
            {
                ++_totalSavedImages;
                ++_currentSavedFocusImage;
                if (_currentSavedFocusImage == MultifocusFrames)
                {
                    _currentSavedFocusImage = 0;
                    ++_currentSavedFrame;
                }
            }
            else
            {
                // No bracketing: every image is its own frame with focus and HDR indices of 0.
                ++_currentSavedFrame;
            }

            return string.Format("photo_{0:D3}_{1:D2}_{2:D2}.jpg", frameNumber, fokusImageNumber, hdrImageNumber);
        }

        /// <summary>
        /// Writes the crop rectangle as text into the session folder on a background task; it
        /// succeeds only once that folder exists, and a null path or any IO error is silently
        /// dropped.
        /// </summary>
        public void SaveRect(Int32Rect rect)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    File.WriteAllText(Path.Combine(_pathToSaveIntermediateImages, "CropInfo.txt"),
                    string.Format("X: {0}\nY: {1}\nWidth: {2}\nHeight: {3}", rect.X, rect.Y, rect.Width, rect.Height));
                }
                catch (Exception)
                {
                }
            });
        }

        public void SaveTemporaryImage(PhotoImage image)
        {
            // Naming happens on the caller's thread so the counters advance in call order even
            // though the writes run concurrently.
            string fileName = PrepareImageName();
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Init is called for every image with that image's own size before conversion;
                    // a false return skips the image.
                    if (!_exportImageMaker.Init(image.GetWidth(),
                                        image.GetHeight(), false))
                    {
                        return;
                    }

                    PhotoImage photoForSavingImage = _exportImageMaker.MakeExportImage(image, false);

                    if (photoForSavingImage == null || !photoForSavingImage.Compress())
                    {
                        return;
                    }

                    // Write the JPEG bytes to a file
                    byte[] jpegData = photoForSavingImage.GetJpegData();

                    if (jpegData == null || jpegData.Length == 0)
                    {
                        return;
                    }

                    using (FileStream outputfileStream = new FileStream(Path.Combine(_pathToSaveIntermediateImages,
                        fileName), FileMode.Create))
                    {
                        outputfileStream.Write(jpegData, 0, jpegData.Length);
                    }
                }
                catch (Exception)
                {

                }
            });
        }
    }
}
