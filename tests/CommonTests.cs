/*
 * Tests shared infrastructure: design-time filtering of composed parts, the settings view model,
 * crop sizing rules, metadata collection and loading, preset IDs and file-name cleaning. Only the
 * metadata loading test touches the file system, through a temporary file that it deletes.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Common.Composition;
using Common.Metadata;
using Common.Presets;
using Common.Settings;
using Common.Tools;
using Common.Utils;
using Xunit;

namespace FrontEnd.Tests
{
    public interface IPartUnderTest { }

    /// <summary>
    /// Both parts export the same contract name; only the design-time attribute tells them apart.
    /// </summary>
    [Export("PartUnderTest", typeof(IPartUnderTest))]
    public class RuntimePart : IPartUnderTest { }

    [Export("PartUnderTest", typeof(IPartUnderTest))]
    [DesignTimeExport(DesignTime = true)]
    public class DesignPart : IPartUnderTest { }

    public class CommonTests
    {
        [Theory]
        [InlineData(false, typeof(RuntimePart))]
        [InlineData(true, typeof(DesignPart))]
        public void CompositionPicksThePartOfTheMode(bool designMode, Type expected)
        {
            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(CommonTests).Assembly));
            // The filtering catalog must leave exactly one export for the contract in each mode,
            // since GetExportedValue throws when it finds none or several.
            var container = new CompositionContainer(new DRPartCatalog(catalog, designMode));

            Assert.IsType(expected, container.GetExportedValue<object>("PartUnderTest"));
        }

        [Fact]
        public void SettingsCommandRaisesSaveEventAndFoldersAreWhereTheCodeSays()
        {
            ISettingsViewModel settings = new SettingsViewModel();
            bool saved = false;
            settings.SaveSettingsEvent += (s, e) => saved = true;

            settings.SaveSettingsCommand.Execute(null);

            Assert.True(saved);
            // Both folders are expected under the user's special folders.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Draravo", "ViBox"), settings.AppDataFolder);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ViBox"), settings.LibraryFolder);
        }

        [Fact]
        public void CropKeepsOneSizeForBothAreas()
        {
            var crop = new CropViewModel();

            // Setting one area's width or height sets the shared size and the other area's too.
            // For example, LeftRectWidth 50 gives Width 50 and RightRectWidth 50.
            crop.LeftRectWidth = 50;
            crop.RightRectHeight = 30;

            Assert.Equal(new[] { 50, 50, 50 }, new[] { crop.Width, crop.LeftRectWidth, crop.RightRectWidth });
            Assert.Equal(new[] { 30, 30, 30 }, new[] { crop.Height, crop.LeftRectHeight, crop.RightRectHeight });
        }

        [Fact]
        public void SquareLockingTakesTheShorterSide()
        {
            var crop = new CropViewModel { Width = 300, Height = 200 };

            // Turning square locking on shrinks both sides to the shorter one, so 300 by 200
            // becomes 200 by 200. Later width changes carry over to the height as well.
            crop.IsSquareSize = true;
            Assert.Equal(200, crop.Width);
            Assert.Equal(200, crop.Height);

            crop.Width = 120;
            Assert.Equal(120, crop.RightRectHeight);
        }

        [Fact]
        public void SwitchingStereoClearsTheCrop()
        {
            var crop = new CropViewModel { IsCropDefined = true };

            // Setting IsStereo to false is expected to drop a defined crop.
            crop.IsStereo = false;

            Assert.False(crop.IsCropDefined);
        }

        [Fact]
        public void CollectMetadataKeepsOnlyWhatHandlersAdd()
        {
            var storage = new MetadataStorage();
            // An entry added before collecting is expected to be gone afterwards. A second add for
            // the same key replaces both its value and its encoding.
            storage.AddMetadata("stale", 1);
            storage.OnCollectMetadata = (s, e) =>
            {
                storage.AddMetadata("name", "first");
                storage.AddMetadata("name", "second", Common.Metadata.Encoding.SE_CDATA);
            };

            storage.CollectMetadata();

            var collected = storage.GetMetadataCopy();
            Assert.Equal(new[] { "name" }, collected.Keys.ToArray());
            Assert.Equal("second", collected["name"].Item1);
            Assert.Equal(Common.Metadata.Encoding.SE_CDATA, collected["name"].Item2);
        }

        [Fact]
        public void LoadSettingsOfAReadableFileRunsApplyHandlers()
        {
            string file = Path.GetTempFileName();
            try
            {
                // A small well-formed XML metadata file is enough for the apply handlers to run.
                File.WriteAllText(file, "<Metadata><Exposure>10</Exposure></Metadata>");
                var storage = new MetadataStorage();
                bool applied = false;
                storage.OnApplyMetadata = (s, e) => applied = true;

                storage.LoadSettings(file);

                Assert.True(applied);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void EachNewPresetHasItsOwnID()
        {
            var preset = new SimplePreset();

            Assert.NotEqual(Guid.Empty, preset.ID);
            // A new preset gets a non-empty ID that differs from another new preset's ID.
            Assert.NotEqual(preset.ID, new SimplePreset().ID);
        }

        [Fact]
        public void CleanFileNameReplacesEachInvalidCharacter()
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            // For invalid characters x and y the name would be axbyc, expected back as a-b-c: each
            // invalid character becomes one dash and everything else stays.
            string name = "a" + string.Join("b", invalid) + "c";

            Assert.Equal("a" + string.Join("b", invalid.Select(c => "-")) + "c", StringUtils.CleanFileName(name));
        }
    }
}
