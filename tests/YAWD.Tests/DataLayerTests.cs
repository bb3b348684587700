/*
 * Exercises the data layer on the temporary database from TestDatabase. The tests cover the schema
 * upgrade from version 0 to 4, values stored through MySettings, included, screen saver and
 * excluded entries in WallPaperServices, and the random wallpaper picker. They also cover Dal's
 * fallback database path, the launch and donate values, and enabling or disabling resolutions.
 * Most tests begin with TestDatabase.Fresh, which copies the shipped file again and upgrades it,
 * so one test does not see rows left by another. Each instance owns a temp folder, and Dispose
 * deletes it recursively.
 */
using System;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using Xunit;
using YAWD.BL.Services;
using YAWD.Data;
using YAWD.Exceptions;
using YAWD.Utils;

namespace YAWD.Tests
{
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory gives each test instance a folder with a unique name, which
        /// serves as a real path for the folder and picture tests.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("YAWD.Tests.").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void UpgradeTakesShippedDatabaseToVersion4AndKeepsFolders()
        {
            var dal = TestDatabase.Shipped();
            Assert.Equal("0", dal.GetDbVersion());
            // The row is inserted with raw SQL while the database is still at version 0, so the
            // later assertion shows that included folders survive the upgrade.
            using (var connection = new SQLiteConnection(Dal.ConnectionString))
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO IncludedFolder (Id,FolderPath) VALUES(@id,@path)";
                command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
                command.Parameters.AddWithValue("@path", _folder);
                connection.Open();
                command.ExecuteNonQuery();
            }

            TestDatabase.Upgrade(dal);

            Assert.Equal("4", dal.GetDbVersion());
            var resolutions = ResolutionServices.GetResolutions().Cast<Resolution>().ToList();
            // After the upgrade, the database is expected to hold 20 resolutions, all of them
            // enabled.
            Assert.Equal(20, resolutions.Count);
            Assert.All(resolutions, r => Assert.True(r.Enabled));
            Assert.Contains(_folder, WallPaperServices.GetIncludedFolders());
            // Adding a screen saver folder after the upgrade checks that the upgraded schema
            // accepts that folder type.
            WallPaperServices.AddScreenSaverFolder("/saver");
            Assert.Equal(new[] { "/saver" }, WallPaperServices.GetScreenSaverFolders());
        }

        [Fact]
        public void SettingsReadBackStoredValuesAndFallBackWhenBlank()
        {
            TestDatabase.Fresh();
            // On a fresh database, MySettings.RefreshUnit is expected to equal the application
            // default.
            Assert.Equal(Properties.Settings.Default.RefreshUnit, MySettings.RefreshUnit);

            MySettings.RefreshIntervall = 12;
            MySettings.Layout = WallPaperLayout.Tile;
            MySettings.RefreshUnit = "Seconds";
            Assert.Equal(12, MySettings.RefreshIntervall);
            Assert.Equal(WallPaperLayout.Tile, MySettings.Layout);
            Assert.Equal("Seconds", MySettings.RefreshUnit);

            // A value of only spaces counts as blank, so it reads back as the default and not as
            // the spaces.
            MySettings.RefreshUnit = "  ";
            Assert.Equal(Properties.Settings.Default.RefreshUnit, MySettings.RefreshUnit);
        }

        [Fact]
        public void FoldersAreStoredOncePerTypeAndDeleted()
        {
            TestDatabase.Fresh();
            WallPaperServices.AddIncludeFolder("/walls");
            // Adding the same path twice must still leave a single entry.
            WallPaperServices.AddIncludeFolder("/walls");
            WallPaperServices.AddScreenSaverFolder("/saver");

            Assert.Equal(new[] { "/walls" }, WallPaperServices.GetIncludedFolders());
            Assert.Equal(new[] { "/saver" }, WallPaperServices.GetScreenSaverFolders());

            WallPaperServices.DeleteIncludedFolder("/walls");
            // Once the last folder of a type is deleted, the getter returns null and not an empty
            // collection. Folders of the other type are left untouched.
            Assert.Null(WallPaperServices.GetIncludedFolders());
            Assert.Equal(new[] { "/saver" }, WallPaperServices.GetScreenSaverFolders());
            WallPaperServices.DeleteScreenSaverFolder("/saver");
            Assert.Null(WallPaperServices.GetScreenSaverFolders());
        }

        [Fact]
        public void RandomWallpaperIsAnIncludedPictureThatIsNotExcluded()
        {
            TestDatabase.Fresh();
            // With no included folder, the picker throws NoPictureFolderException. With a folder
            // that holds no pictures, it returns an empty string instead.
            Assert.Throws<NoPictureFolderException>(() => WallPaperServices.GetRandomWallpaper());

            WallPaperServices.AddIncludeFolder(_folder);
            File.WriteAllText(Path.Combine(_folder, "notes.txt"), "");
            Assert.Equal(string.Empty, WallPaperServices.GetRandomWallpaper());

            var kept = Path.Combine(_folder, "a.jpg");
            var excluded = Path.Combine(_folder, "sub", "b.png");
            Directory.CreateDirectory(Path.GetDirectoryName(excluded));
            File.WriteAllText(kept, "");
            File.WriteAllText(excluded, "");
            WallPaperServices.AddExcludeWallPaper(excluded);
            // All ten draws must return a.jpg, because b.png is excluded and notes.txt is not a
            // picture, which leaves a single candidate.
            for (var i = 0; i < 10; i++)
                Assert.Equal(kept, WallPaperServices.GetRandomWallpaper());

            WallPaperServices.AddScreenSaverFolder(_folder);
            Assert.Equal(kept, WallPaperServices.GetRandomScreenSaver());
            // Excluding the last picture makes both pickers return an empty string, so the
            // exclusion list also applies to the screen saver choice.
            WallPaperServices.AddExcludeWallPaper(kept);
            Assert.Equal(string.Empty, WallPaperServices.GetRandomWallpaper());
            Assert.Equal(string.Empty, WallPaperServices.GetRandomScreenSaver());
        }

        [Fact]
        public void MissingSavedDatabaseFallsBackToDocumentsAndSavesThatPath()
        {
            TestDatabase.Shipped();
            // HOME is replaced so that the Personal folder used for the fallback path points into
            // the temp folder. The finally block restores it.
            var home = Environment.GetEnvironmentVariable("HOME");
            try
            {
                Environment.SetEnvironmentVariable("HOME", _folder);
                var fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "Yawd", "Yawd.db");
                Directory.CreateDirectory(Path.GetDirectoryName(fallback));
                File.Copy(TestDatabase.DbPath, fallback);
                // The saved path names a file that does not exist, which is the case that sends
                // Dal to the fallback in the Documents folder.
                Properties.Settings.Default.DatabasePath = "Data Source=" + Path.Combine(_folder, "gone.db");

                // Dal's constructor is not public, so CreateInstance with nonPublic set to true
                // builds a new instance, which runs its path check again.
                Activator.CreateInstance(typeof(Dal), true);

                Assert.Equal("Data Source=" + fallback, Properties.Settings.Default.DatabasePath);
                Assert.Equal(Properties.Settings.Default.DatabasePath, Dal.ConnectionString);
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                // Deleting the per-user configuration file and creating a new Dal on the test
                // database keeps the fallback path from reaching later tests.
                File.Delete(System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
                Properties.Settings.Default.DatabasePath = "Data Source=" + TestDatabase.DbPath;
                Activator.CreateInstance(typeof(Dal), true);
            }
        }

        [Fact]
        public void LaunchCountAndDonateAreSeededThenUpdated()
        {
            var dal = TestDatabase.Fresh();
            // A fresh database starts the launch count at 1. UpdateCount replaces the count rather
            // than adding to it, so it reads 5 and not 6.
            Assert.Equal(1, dal.GetLaunch());
            dal.UpdateCount(5);
            Assert.Equal(5, dal.GetLaunch());

            Assert.False(dal.GetDonate());
            // Reading GetDonate twice shows that reading does not set the flag; only UpdateDonate
            // does.
            Assert.False(dal.GetDonate());
            dal.UpdateDonate();
            Assert.True(dal.GetDonate());
        }

        [Fact]
        public void DisabledResolutionIsSavedAndLeftOut()
        {
            TestDatabase.Fresh();
            var resolutions = ResolutionServices.GetResolutions();
            var off = (Resolution)resolutions[3];
            off.Enabled = false;

            ResolutionServices.UpdateResolutions(resolutions);

            Assert.False(ResolutionServices.GetResolutions().Cast<Resolution>().Single(r => r.Id == off.Id).Enabled);
            var enabled = ResolutionServices.GetEnabledResolutions();
            // 20 resolutions minus the one disabled leaves 19, and the disabled name must be
            // missing from the enabled list.
            Assert.Equal(19, enabled.Count);
            Assert.DoesNotContain(off.Name, enabled);
        }
    }
}
