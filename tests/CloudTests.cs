/*
 * Tests the cloud view model and the Stone model. Each test redirects application data to a
 * temporary folder, saves uploader preferences there and points the cloud URL at a per-run path.
 * The cloud API at that URL is expected to serve the stones whose files are written under the
 * matching temporary folder. Asynchronous lookups report through one shared wait handle, so a new
 * Handler must be made for each call before Wait is used on it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CSharpUtils;
using Microsoft.Win32;
using ViBoxCloud;
using ViBoxCloud.Stone;
using Xunit;
using Pref = CSharpUtils.ExternalPreferences.ExternalPreference;

namespace FrontEnd.Tests
{
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// The view model reads this registry value to find the uploader's install folder; the test
        /// points it at its own base directory and restores it afterwards.
        /// </summary>
        private const string UploaderKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{1FC4D417-5012-46C3-AE56-B4B2CADBD497}_is1";
        private const string UploaderValue = "Inno Setup: App Path";

        /// <summary>
        /// Field initializers run before the constructor body, so the preferences saved there land
        /// in the temporary application-data folder.
        /// </summary>
        private readonly TempAppData _appData = new TempAppData();
        private readonly string _run = Guid.NewGuid().ToString("N");
        private readonly string _stones;

        public CloudTests()
        {
            ExternalPreferences.SavePreference(Pref.folderForMonitoring_str, "/data/in/");
            ExternalPreferences.SavePreference(Pref.clientID_str, "maker");
            ExternalPreferences.SavePreference(Pref.clientSec_str, "key");
            ExternalPreferences.SavePreference(Pref.cloudUrl_str, "http://stand-in.test/" + _run + "/");
            _stones = Path.Combine(Path.GetTempPath(), "CloudApiStandIn", "stand-in.test", _run, "stones");
            // S1 gets fields, a two-row basis and a model file; S2 stays empty, so any lookup that
            // needs its files fails.
            string stone = Directory.CreateDirectory(Path.Combine(_stones, "S1")).FullName;
            File.WriteAllText(Path.Combine(stone, "fields.txt"), "color=D\ncarat=1.25\n");
            File.WriteAllText(Path.Combine(stone, "basis_top.txt"), "1 0 0.5\n-2.25 0 1");
            File.WriteAllText(Path.Combine(stone, "model.dmc"), "model of S1");
            Directory.CreateDirectory(Path.Combine(_stones, "S2"));
        }

        public void Dispose()
        {
            _appData.Dispose();
            // Removes the whole per-run folder, which is the parent of the stones folder.
            Directory.Delete(Path.GetDirectoryName(_stones), true);
        }

        [Fact]
        public void SettingsComeFromTheUploadersPreferencesAndTheUploaderStarts()
        {
            var cloud = new CloudViewModel();
            Assert.Equal("/data/in/", cloud.UploadFolderPath);
            Assert.Equal("maker", cloud.ManufacturerID);

            // Writing under HKEY_LOCAL_MACHINE needs rights to do so. In finally the previous
            // value is put back, or the value is deleted when there was none.
            object previous = Registry.GetValue(UploaderKey, UploaderValue, null);
            Registry.SetValue(UploaderKey, UploaderValue, AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                Assert.True(cloud.IsUploaderEnabled);
                cloud.StartUploader();

                // The uploader runs in its own process with the same preferences and logs that its
                // monitor cannot start, as the monitored folder does not exist.
                string log = Path.Combine(_appData.Root, "CloudUploader", "CloudUploader.log");
                var clock = Stopwatch.StartNew();
                // Polls for up to 30 seconds because the uploader writes its log from a separate
                // process.
                while (!(File.Exists(log) && File.ReadAllText(log).Contains("LE_WRONG_LOCAL_FOLDER_FOR_MONITORING")) && clock.Elapsed.TotalSeconds < 30)
                    Thread.Sleep(200);
                Assert.Contains("LE_WRONG_LOCAL_FOLDER_FOR_MONITORING", File.ReadAllText(log));
            }
            finally
            {
                if (previous != null)
                    Registry.SetValue(UploaderKey, UploaderValue, previous);
                else
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UploaderKey.Substring(@"HKEY_LOCAL_MACHINE\".Length), true))
                        key.DeleteValue(UploaderValue);
            }
            // Checked after the restore, so the flag is expected to follow the registry value as
            // it stands now.
            Assert.Equal(previous != null, cloud.IsUploaderEnabled);
        }

        [Fact]
        public void StoneParamsAreLookedUpInTheCloud()
        {
            var cloud = new CloudViewModel();

            Assert.Equal("D", cloud.GetStoneParams("S1").GetField("color"));
            Assert.Equal("1.25", cloud.GetStoneParams("S1").GetField("carat"));
            // An unknown or empty stone ID gives null.
            Assert.Null(cloud.GetStoneParams("S9"));
            Assert.Null(cloud.GetStoneParams(""));
        }

        [Fact]
        public void StoneModelIsDownloadedToThePathGiven()
        {
            var cloud = new CloudViewModel();
            string path = Path.Combine(_appData.Root, "S1.dmc");

            // Wait first asserts that GetStoneModel returned true, meaning a download started,
            // then waits for the handler. S2 has no model file, so its download reports an error,
            // while an empty ID returns false without starting.
            Assert.False(Wait<CloudViewModel.DownloadEventArgs>(cloud.GetStoneModel("S1", path, Handler<CloudViewModel.DownloadEventArgs>())).IsError);
            Assert.Equal("model of S1", File.ReadAllText(path));
            Assert.True(Wait<CloudViewModel.DownloadEventArgs>(cloud.GetStoneModel("S2", path + "2", Handler<CloudViewModel.DownloadEventArgs>())).IsError);
            Assert.False(cloud.GetStoneModel("", path, (s, e) => { }));
        }

        [Fact]
        public void StoneBasisIsHandedBack()
        {
            var cloud = new CloudViewModel();

            var basis = Wait<CloudViewModel.BasisEventArgs>(cloud.GetStoneBasis("S1", "top", Handler<CloudViewModel.BasisEventArgs>()));
            Assert.False(basis.IsError);
            // The six numbers of both basis rows come back flattened in file order.
            Assert.Equal(new[] { 1, 0, 0.5, -2.25, 0, 1 }, basis.Transform);
            Assert.True(Wait<CloudViewModel.BasisEventArgs>(cloud.GetStoneBasis("S2", "top", Handler<CloudViewModel.BasisEventArgs>())).IsError);
            Assert.False(cloud.GetStoneBasis("", "top", (s, e) => { }));
        }

        [Fact]
        public void FancyColorAndColorFollowEachOther()
        {
            // Setting Color to Fancy turns IsFancyColor on. Setting a fancy grade after Color D
            // turns Color into Fancy. Setting a plain color afterwards clears both grade and hue.
            var stone = new Stone { Color = "Fancy" };
            Assert.True(stone.IsFancyColor);

            stone = new Stone { Color = "D", FancyGrade = "Intense" };
            Assert.Equal("Fancy", stone.Color);
            Assert.Equal("Intense", stone.FancyGrade);

            stone.FancyHue = "Yellow";
            stone.Color = "E";
            Assert.False(stone.IsFancyColor);
            Assert.Null(stone.FancyGrade);
            Assert.Null(stone.FancyHue);

            stone.IsFancyColor = true;
            Assert.Equal("Fancy", stone.Color);
        }

        [Fact]
        public void ClearEmptiesTheStone()
        {
            var stone = new Stone { ID = "S1", Weight = 1.5m, Cut = "Round", Clarity = "VS1", FancyGrade = "Vivid", IsUploadedToCloud = true };

            stone.Clear();

            // Clear is expected to leave every listed member null, IsFancyColor included; only
            // IsUploadedToCloud comes back as false.
            Assert.Equal(new object[] { null, null, null, null, null, null, null, false },
                new object[] { stone.ID, stone.Weight, stone.Cut, stone.Clarity, stone.Color, stone.IsFancyColor, stone.FancyGrade, stone.IsUploadedToCloud });
        }

        private ManualResetEvent _done = new ManualResetEvent(false);
        private EventArgs _result;

        /// <summary>
        /// Resets the shared event before each call so that a Set left over from an earlier call
        /// cannot satisfy the next Wait. The returned handler stores the event arguments and then
        /// signals.
        /// </summary>
        private EventHandler<T> Handler<T>() where T : EventArgs
        {
            _done.Reset();
            return (s, e) => { _result = e; _done.Set(); };
        }

        /// <summary>
        /// Fails when the call did not start or no result arrived within 20 seconds; the cast
        /// expects the handler to have received arguments of type T.
        /// </summary>
        private T Wait<T>(bool started) where T : EventArgs
        {
            Assert.True(started);
            Assert.True(_done.WaitOne(TimeSpan.FromSeconds(20)));
            return (T)_result;
        }
    }
}
