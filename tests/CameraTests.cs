/*
 * Checks the intermediate image saver and the camera connection helpers. Each test gets its own
 * temporary root with a sessions folder. Settings reach the saver through an XML settings file
 * written into that root, with AppDataFolder pointed at it. Frame files are polled for, up to ten
 * seconds, instead of being read at once. The connection tests flip a static camera-attached flag
 * and restore it in finally.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Camera;
using Camera.Canon;
using Common.Settings;
using EDSDKLib;
using ImageProcessorWrapper;
using Xunit;

namespace FrontEnd.Tests
{
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a fresh, uniquely named root, so runs never see each other's
        /// sessions; Dispose removes it recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "FrontEndTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _savePath;

        public CameraTests()
        {
            _savePath = Directory.CreateDirectory(Path.Combine(_root, "sessions")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void FramesAreNamedWithExposuresUpThenDown()
        {
            // With HDRFrames 3, the first number in the expected names counts groups of three
            // frames and the last counts the exposure. The first group goes 00, 01, 02 and the
            // second goes back down 02, 01, 00.
            var saver = new IntermediateImageSaver(SettingsWith(_savePath, 1, 5)) { HDRFrames = 3 };
            string[] expected = { "photo_000_00_00.jpg", "photo_000_00_01.jpg", "photo_000_00_02.jpg",
                                  "photo_001_00_02.jpg", "photo_001_00_01.jpg", "photo_001_00_00.jpg" };

            for (int call = 0; call < expected.Length; call++)
            {
                // Each frame is 10 + call pixels wide, so the width read back shows which frame
                // landed under which name. For example, the fourth call (width 13) must appear as
                // photo_001_00_02.jpg.
                saver.SaveTemporaryImage(new PhotoImage(new Bitmap(10 + call, 8)));
                Assert.Equal(10 + call, WaitForJpegWidth(expected[call]));
            }
            saver.SaveRect(new Int32Rect(1, 2, 30, 40));

            // All six frames and the crop file are expected in a single session folder under the
            // save path.
            string session = Directory.GetDirectories(_savePath).Single();
            Assert.Equal(expected.OrderBy(n => n), Directory.GetFiles(session, "*.jpg").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("X: 1\nY: 2\nWidth: 30\nHeight: 40", WaitForText(Path.Combine(session, "CropInfo.txt")));
        }

        [Fact]
        public void NothingIsSavedWithoutSettingsFile()
        {
            // No settings file is written here, so after saving, the only entry allowed under the
            // root is the sessions folder made by the constructor.
            var saver = new IntermediateImageSaver(new SettingsViewModel { AppDataFolder = _root });

            saver.SaveTemporaryImage(new PhotoImage(new Bitmap(4, 4)));

            Assert.Equal(new[] { _savePath.TrimEnd('/') }, Directory.GetFileSystemEntries(_root, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void StartPrunesOldestSessionsOverTheLimitKeepingTheMinimum()
        {
            // The names sort in time order but are created out of order. At 600 MiB each, the four
            // sessions hold 2400 MiB against a 1 GB limit with a minimum of two. The two oldest
            // are removed, and the remaining 1200 MiB is kept even though it is still over the
            // limit, because the minimum count has been reached.
            string[] sessions = { "2024-01-01-00-00-03", "2024-01-01-00-00-01", "2024-01-01-00-00-04", "2024-01-01-00-00-02" };
            foreach (string session in sessions)
            {
                // SetLength gives the file its size without writing its contents.
                using (var file = File.Create(Path.Combine(Directory.CreateDirectory(Path.Combine(_savePath, session)).FullName, "frame.jpg")))
                    file.SetLength(600L * 1024 * 1024);
            }

            // Constructing the saver is enough to trigger pruning.
            new IntermediateImageSaver(SettingsWith(_savePath, 1, 2));

            Assert.Equal(new[] { "2024-01-01-00-00-03", "2024-01-01-00-00-04" },
                Directory.GetDirectories(_savePath).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void ConnectingOpensTheSessionAndSavesToTheHost()
        {
            CanonRef camera;
            Assert.True(new CameraInitializer().ConnectToCamera(out camera));

            uint saveTo;
            Assert.True(CanonCameraHelper.GetPropertyValue(camera, EDSDK.PropID_SaveTo, out saveTo));
            Assert.Equal(2u, saveTo);
        }

        [Fact]
        public void ConnectingFailsWithoutCamera()
        {
            // The flag is static, so finally puts it back for the tests that expect an attached
            // camera.
            EDSDK.CameraAttached = false;
            try
            {
                CanonRef camera;
                Assert.False(new CameraInitializer().ConnectToCamera(out camera));
            }
            finally
            {
                EDSDK.CameraAttached = true;
            }
        }

        [Fact]
        public void CameraPropertyIsWrittenAndReadBack()
        {
            const uint exposureProperty = 0x0406;
            CanonRef camera;
            new CameraInitializer().ConnectToCamera(out camera);

            Assert.True(CanonCameraHelper.SetPropertyValue(camera, exposureProperty, 0x58u));
            uint value;
            Assert.True(CanonCameraHelper.GetPropertyValue(camera, exposureProperty, out value));
            Assert.Equal(0x58u, value);

            // A zero camera handle or a property id of 0 makes both calls fail, and a failed read
            // leaves the out value at 0.
            Assert.False(CanonCameraHelper.SetPropertyValue(IntPtr.Zero, exposureProperty, 0x60u));
            Assert.False(CanonCameraHelper.SetPropertyValue(camera, 0, 0x60u));
            Assert.False(CanonCameraHelper.GetPropertyValue(IntPtr.Zero, exposureProperty, out value));
            Assert.False(CanonCameraHelper.GetPropertyValue(camera, 0, out value));
            Assert.Equal(0u, value);
        }

        private SettingsViewModel SettingsWith(string savePath, int maxSizeInGB, int minMoviesCount)
        {
            // The settings file goes into the root that becomes AppDataFolder, which is where the
            // saver is expected to find it.
            File.WriteAllText(Path.Combine(_root, "IntermediateDataSettings.xml"), string.Format(
                "<Settings><SavePath>{0}</SavePath><MaxSizeInGB>{1}</MaxSizeInGB><MinMoviesCount>{2}</MinMoviesCount></Settings>",
                savePath, maxSizeInGB, minMoviesCount));
            return new SettingsViewModel { AppDataFolder = _root };
        }

        /// <summary>
        /// Retries every 50 ms while the file is missing or not yet a readable image. Once ten
        /// seconds have passed, the exception filter lets the last error through. The bytes are
        /// copied into memory first so the Bitmap does not hold the file open.
        /// </summary>
        private int WaitForJpegWidth(string fileName)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    string file = Directory.GetFiles(_savePath, fileName, SearchOption.AllDirectories).Single();
                    using (var image = new Bitmap(new MemoryStream(File.ReadAllBytes(file))))
                        return image.Width;
                }
                catch (Exception) when (clock.Elapsed.TotalSeconds < 10)
                {
                    Thread.Sleep(50);
                }
            }
        }

        private static string WaitForText(string file)
        {
            var clock = Stopwatch.StartNew();
            while (!File.Exists(file) && clock.Elapsed.TotalSeconds < 10)
                Thread.Sleep(50);
            // The extra pause gives the writer time to finish after the file first appears; if it
            // never appears, ReadAllText throws.
            Thread.Sleep(100);
            return File.ReadAllText(file);
        }
    }
}
