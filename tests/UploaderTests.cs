/*
 * Tests the cloud uploader: the folder monitor end to end, the program's exit code, how upload
 * items are classified and read from names and XML, the log line format and notification rules,
 * user settings and client parameters, response checks, the video ID parser and a parameter combo
 * box. Tests that touch preferences wrap them in a TempAppData, so preferences and the uploader
 * log go to a temporary folder. The end-to-end test uses a per-run cloud URL and removes the
 * matching temporary folder afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Cloud_API_ManagedWrapper;
using CSharpCloudUploader;
using CSharpCloudUtils;
using CSharpUtils;
using Xunit;
using Pref = CSharpUtils.ExternalPreferences.ExternalPreference;

namespace FrontEnd.Tests
{
    public class UploaderTests
    {
        [Fact]
        public void MonitorUploadsAMovieAndMetricRecordsRejectsOtherFilesAndLogsTheLink()
        {
            using (var appData = new TempAppData())
            {
                // CreateFolder returns paths ending in a separator, so file names can be appended
                // directly.
                string monitored = appData.CreateFolder("in"), uploaded = appData.CreateFolder("uploaded"), rejected = appData.CreateFolder("rejected");
                ExternalPreferences.SavePreference(Pref.folderForMonitoring_str, monitored);
                ExternalPreferences.SavePreference(Pref.folderForUploaded_str, uploaded);
                ExternalPreferences.SavePreference(Pref.folderForRejected_str, rejected);
                ExternalPreferences.SavePreference(Pref.clientID_str, "client");
                ExternalPreferences.SavePreference(Pref.clientSec_str, "secret");
                // The movie name carries the stone ID STONE and the hash HASH as its second and
                // fourth parts, matching the naming theory below. notes.txt is expected to end up
                // in the rejected folder.
                File.WriteAllText(monitored + "x_STONE_y_HASH.mp4", "movie");
                File.WriteAllText(monitored + "notes.txt", "notes");
                // Expected outcomes for these records: rec_metrics and rec_start reach the cloud's
                // metrics folder, rec2_stop is rejected, and busy_start stays put while its
                // metrics file is still being written.
                foreach (string name in new[] { "g_S1_r_rec_metrics_x.json", "g_S1_r_rec_start.json", "g_S1_r_rec2_stop.json", "g_S1_r_busy_start.json" })
                    File.WriteAllText(monitored + name, name);
                // The file is held open without sharing and holds only half of its content, so the
                // monitor cannot read it yet. It is finished and closed only after the first
                // snapshot.
                var busyMetrics = new FileStream(monitored + "g_S1_r_busy_metrics_x.json", FileMode.Create, FileAccess.Write, FileShare.None);
                busyMetrics.WriteByte((byte)'{');
                var settings = new CloudUserSettings();
                // Assigned without a trailing separator, unlike the preference saved above.
                settings.LocalFoldersSettings.FolderForRejected = rejected.TrimEnd(Path.DirectorySeparatorChar);
                string run = Guid.NewGuid().ToString("N"), url = "http://stand-in.test/" + run + "/";
                // Saved only after CloudUserSettings is built, because building it resets the URL
                // preference to the default, as the user settings test further down shows.
                ExternalPreferences.SavePreference(Pref.cloudUrl_str, url);
                string logFile = Path.Combine(appData.Root, "CloudUploader", "CloudUploader.log");

                var monitor = new CloudFolderMonitor();
                Assert.True(monitor.Initialize(new ClientParams(), settings, CloudUploadTargetManaged.COLLECTOR, false));
                var clock = Stopwatch.StartNew();
                // Waits, up to 30 seconds, until at most the two busy files remain. A further 1.5
                // s lets anything still being moved settle before the snapshot.
                while (Directory.GetFiles(monitored).Length > 2 && clock.Elapsed.TotalSeconds < 30)
                    Thread.Sleep(200);
                Thread.Sleep(1500);
                // Taken while the metrics file is still locked, to show the busy pair was left in
                // place rather than rejected.
                string[] leftWhileWritten = Directory.GetFiles(monitored).Select(Path.GetFileName).OrderBy(n => n).ToArray();
                string metrics = Path.Combine(Path.GetTempPath(), "CloudApiStandIn", "stand-in.test", run, "metrics");
                string[] metricsWhileWritten = Directory.GetFiles(metrics).Select(Path.GetFileName).OrderBy(n => n).ToArray();
                busyMetrics.WriteByte((byte)'}');
                busyMetrics.Dispose();
                // Uses the same stopwatch, so the whole wait is capped at 60 seconds from the
                // start of monitoring. ReadLog returns an empty string until the log can be
                // opened.
                while (!ReadLog(logFile).Contains("LE_URL_OBTAINED_FOR_MEDIA") && clock.Elapsed.TotalSeconds < 60)
                    Thread.Sleep(500);
                // Stops the monitor before the assertions, so a failing assertion does not leave
                // it running.
                monitor.Clear();

                try
                {
                    Assert.Equal(new[] { "g_S1_r_busy_metrics_x.json", "g_S1_r_busy_start.json" }, leftWhileWritten);
                    Assert.Equal(new[] { "g_S1_r_rec_metrics_x.json", "g_S1_r_rec_start.json" }, metricsWhileWritten);
                    // The locked file was uploaded later with its complete content.
                    Assert.Equal("{}", File.ReadAllText(Path.Combine(metrics, "g_S1_r_busy_metrics_x.json")));
                    Assert.True(File.Exists(uploaded + "x_STONE_y_HASH.mp4"));
                    Assert.True(File.Exists(rejected + "notes.txt"));
                    Assert.True(File.Exists(rejected + "g_S1_r_rec2_stop.json"));
                    Assert.Empty(Directory.GetFiles(monitored));

                    CCloudAPIManaged api = CCloudAPIManaged.GetInstance();
                    api.SetBaseURL(url);
                    COpResultManaged stones = api.GetStones();
                    // Finds the movie's stone by ID among all stones; Single fails if the stone is
                    // missing or listed twice.
                    int stone = Enumerable.Range(0, stones.GetStonesCount()).Single(i => stones.GetStoneParams(i).GetStoneID() == "STONE");
                    Assert.Contains("HASH", Enumerable.Range(0, stones.GetStoneVideosCount(stone)).Select(i => stones.GetStoneVideo(stone, i).GetHash()));

                    // Each log line is one XML element. Exactly one link event is expected, and
                    // its URL must match the stone's link field.
                    var linkEvent = ReadLog(logFile).Split('\n').Where(l => l.Contains("LE_URL_OBTAINED_FOR_MEDIA"))
                        .Select(l => new LogEvent(ToElement(l))).Single();
                    Assert.Equal("HASH", linkEvent.FileForUpload.GetFileHash());
                    Assert.Equal(stones.GetStoneParams(stone).GetField("link"), linkEvent.URL);
                }
                finally
                {
                    // Removes the per-run cloud data even when an assertion fails.
                    Directory.Delete(Path.Combine(Path.GetTempPath(), "CloudApiStandIn", "stand-in.test", run), true);
                }
            }
        }

        [Fact]
        public void UploaderExitsWithCodeOneWhenTheMonitorCannotStart()
        {
            using (new TempAppData())
            {
                // Fresh application data holds no folder to monitor, so Main is expected to return
                // 1.
                Assert.Equal(1, Program.Main(new string[0]));
            }
        }

        [Theory]
        [InlineData("shots/Photo.JPG", FileForUploadToCloudType.IMAGE)]
        [InlineData("shots/turn.webm", FileForUploadToCloudType.MOVIE)]
        [InlineData("shots/notes.txt", FileForUploadToCloudType.UNKNOWN)]
        [InlineData("shots/README", FileForUploadToCloudType.UNKNOWN)]
        public void CreatePicksTheKindByExtension(string fileName, FileForUploadToCloudType expected)
        {
            // Only the extension decides the kind, matched regardless of case; a name with no
            // extension is UNKNOWN.
            Assert.Equal(expected, FileForUploadToCloud.Create(fileName, null).GetUploadedFileType());
        }

        [Fact]
        public void UploadItemComesBackFromItsXmlAttributes()
        {
            // A name with a space and no underscores gives its whole base name as the stone ID.
            // The round trip through XML attributes keeps the kind, name, stone ID and hash.
            FileForUploadToCloud image = FileForUploadToCloud.Create("/shots/R12 pear.jpg", null);
            XmlElement element = new XmlDocument().CreateElement("event");

            image.SetDataToXmlElementAsAttributes(element);
            FileForUploadToCloud copy = FileForUploadToCloud.CreateFromXmlElement(element);

            Assert.Equal(FileForUploadToCloudType.IMAGE, copy.GetUploadedFileType());
            Assert.Equal("/shots/R12 pear.jpg", copy.GetFileName());
            Assert.Equal("R12 pear", copy.GetStoneID());
            Assert.Equal(image.GetFileHash(), copy.GetFileHash());
        }

        [Theory]
        [InlineData("a_S1_b_h9.mp4", "S1", "h9")]
        [InlineData("a_S1_b_h9_source.mov", "S1", "h9")]
        [InlineData("R12+x_y.mp4", "R12", null)]
        [InlineData("R12_a_b_c_d_e.mp4", "R12", null)]
        [InlineData("_R12.mp4", "_R12", null)]
        public void MovieTakesStoneAndHashFromItsName(string fileName, string stone, string hash)
        {
            // Expected splits: a_S1_b_h9 takes S1 and h9 from its second and fourth parts, also
            // with a _source suffix. R12+x_y, R12_a_b_c_d_e and _R12 each give a stone ID but no
            // hash.
            FileForUploadToCloud movie = FileForUploadToCloud.Create(fileName, null);
            string randomHash = movie.GetFileHash();

            Assert.True(movie.NeedToUpload());
            Assert.Equal(stone, movie.GetStoneID());
            // When the name carries no hash, the file must keep reporting the generated hash it
            // gave first.
            Assert.Equal(hash ?? randomHash, movie.GetFileHash());
        }

        [Fact]
        public void LogLineIsReadBack()
        {
            var movie = FileForUploadToCloud.Create("/in/a_S1_b_h9.mp4", null);
            // A URL with a space and a non-ASCII letter, plus a two-line description, must survive
            // the line format.
            var logged = new LogEvent(LogEventType.LE_URL_OBTAINED_FOR_MEDIA, movie, "http://stones/S1 ü");
            logged.DetailedDescription = "line one\nline two";

            var read = new LogEvent(ToElement(logged.GetEventAsLine()));

            Assert.Equal(LogEventType.LE_URL_OBTAINED_FOR_MEDIA, read.EventType);
            Assert.Equal("line one\nline two", read.DetailedDescription);
            Assert.Equal("http://stones/S1 ü", read.URL);
            // Timestamps are compared through ToString, so only what ToString shows has to survive
            // the line format.
            Assert.Equal(logged.TimeStamp.ToString(), read.TimeStamp.ToString());
            Assert.Equal(movie.GetFileName(), read.FileForUpload.GetFileName());
            Assert.Equal(movie.GetFileHash(), read.FileForUpload.GetFileHash());
            // Events read back from a line are marked as read.
            Assert.True(read.Read);
            // An event logged without a URL reads back with an empty string rather than null.
            Assert.Equal("", new LogEvent(ToElement(new LogEvent(LogEventType.LE_NEW_FILE).GetEventAsLine())).URL);
        }

        [Fact]
        public void CategoriesRankInformationBelowWarningBelowErrorAndSuccess()
        {
            // SUCCESS and ERROR rank equal, each counting as at least the other; WARNING ranks
            // above INFORMATION and below ERROR.
            Assert.True(LogEventCategoryUtils.IsEqualOrGreater(LogEventCategory.SUCCESS, LogEventCategory.ERROR));
            Assert.True(LogEventCategoryUtils.IsEqualOrGreater(LogEventCategory.ERROR, LogEventCategory.SUCCESS));
            Assert.True(LogEventCategoryUtils.IsEqualOrGreater(LogEventCategory.WARNING, LogEventCategory.INFORMATION));
            Assert.False(LogEventCategoryUtils.IsEqualOrGreater(LogEventCategory.WARNING, LogEventCategory.ERROR));
            Assert.Equal(LogEventCategory.ERROR, new LogEvent(LogEventType.LE_FILE_REJECTED).GetEventCategory());
            Assert.Equal("File has been rejected", StringEnum.GetString(LogEventType.LE_FILE_REJECTED));
        }

        [Theory]
        [InlineData(LogEventType.LE_FILE_REJECTED, LogEventCategory.WARNING, true)]
        [InlineData(LogEventType.LE_NEW_FILE, LogEventCategory.WARNING, false)]
        [InlineData(LogEventType.LE_URL_OBTAINED_FOR_MEDIA, LogEventCategory.ERROR, true)]
        [InlineData(LogEventType.LE_FILE_UPLOADED, LogEventCategory.ERROR, false)]
        [InlineData(LogEventType.LE_FILE_UPLOADED, LogEventCategory.WARNING, true)]
        public void UserIsNotifiedOfEventsAtTheMinimumCategory(LogEventType type, LogEventCategory minimum, bool notify)
        {
            // The user is notified when the event's category is at or above the minimum. For
            // example, a rejected file (ERROR) notifies at WARNING, and the uploaded event passes
            // WARNING but not ERROR. Events marked as read never notify.
            Assert.Equal(notify, new LogEvent(type).ShouldNotifyUser(minimum));
            Assert.False(new LogEvent(type) { Read = true }.ShouldNotifyUser(minimum));
        }

        [Fact]
        public void UserSettingsSaveFoldersWithTrailingSeparatorAndResetTheUrl()
        {
            using (new TempAppData())
            {
                // The Windows-style folder saved without a trailing separator is expected back
                // with a backslash appended. The unset rejected folder stays unset, and the cloud
                // URL is put back to the default constant.
                ExternalPreferences.SavePreference(Pref.folderForMonitoring_str, @"C:\in");
                ExternalPreferences.SavePreference(Pref.folderForUploaded_str, "/data/up/");
                ExternalPreferences.SavePreference(Pref.cloudUrl_str, "http://other.test/api/");

                var settings = new CloudUserSettings();

                Assert.Equal(@"C:\in\", ExternalPreferences.LoadPreference(Pref.folderForMonitoring_str));
                Assert.Equal("/data/up/", settings.LocalFoldersSettings.FolderForUploaded);
                Assert.Null(ExternalPreferences.LoadPreference(Pref.folderForRejected_str));
                Assert.Equal(CloudConsts.CLOUD_API_BASE_URL, ExternalPreferences.LoadPreference(Pref.cloudUrl_str));
            }
        }

        [Fact]
        public void ClientParamsGiveEmptyStringsForMissingValues()
        {
            using (new TempAppData())
            {
                ExternalPreferences.SavePreference(Pref.clientID_str, "client");

                var clientParams = new ClientParams();

                // A missing preference comes back as an empty string rather than null.
                Assert.Equal("client", clientParams.UserName);
                Assert.Equal("", clientParams.Secret);
            }
        }

        [Fact]
        public void CheckResponseAcceptsOnlyOkResults()
        {
            CCloudAPIManaged api = CCloudAPIManaged.GetInstance();
            api.SetBaseURL("http://stand-in.test/" + Guid.NewGuid().ToString("N") + "/");

            // Only OK results pass: the stones list passes, while the parameters of an unknown
            // stone and a null response fail.
            Assert.True(CloudResponseUtils.CheckResponse(api.GetStones(), false));
            Assert.False(CloudResponseUtils.CheckResponse(api.GetStoneParams("unknown"), false));
            Assert.False(CloudResponseUtils.CheckResponse(null, false));
        }

        [Fact]
        public void VideoIDParserSplitsFourParts()
        {
            // The ID is split on underscores and the first four parts are used. Extra parts are
            // ignored, and a missing part or a null ID gives an empty string.
            var parser = new VideoIDParser("b2b_sid_webm_h1_extra");
            Assert.Equal(new[] { "b2b", "sid", "webm", "h1" }, new[] { parser.GetB2BID(), parser.GetB2BSID(), parser.GetFormat(), parser.GetHash() });
            Assert.Equal("", new VideoIDParser("b2b_sid_webm").GetHash());
            Assert.Equal("", new VideoIDParser(null).GetB2BID());
        }

        [Fact]
        public void ComboBoxIsFilledWithTheTitlesOfOneParameterType()
        {
            var values = new CStonesParamsValuesManaged();
            values.AddStonesParamsValue(StonesParamsTypeManaged.SHAPE, "RD", "Round", "1");
            values.AddStonesParamsValue(StonesParamsTypeManaged.CLARITY, "VS1", "VS 1", "7");
            values.AddStonesParamsValue(StonesParamsTypeManaged.SHAPE, "OV", "Oval", "2");
            using (var comboBox = new ComboBox())
            {
                comboBox.Items.Add("stale");

                StoneParamsFormGUIUtils.InitializeCBStoneParams(values, comboBox, StonesParamsTypeManaged.SHAPE);

                // Existing items are cleared and only SHAPE values are added, each by its title,
                // in the order they were added.
                Assert.Equal(new object[] { "Round", "Oval" }, comboBox.Items.Cast<object>().ToArray());
            }
        }

        private static string ReadLog(string path)
        {
            try
            {
                // Opened with ReadWrite sharing so the log can be read while the uploader still
                // has it open for writing.
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd();
            }
            catch (IOException)
            {
                // A missing or locked log reads as empty, so the callers simply keep polling.
                return "";
            }
        }

        private static XmlElement ToElement(string line)
        {
            var document = new XmlDocument();
            // Throws XmlException when the line is not one well-formed element.
            document.LoadXml(line);
            return document.DocumentElement;
        }
    }
}
