/*
 * Runs the Bing provider against the StandIn server and checks which picture files end up in the
 * Bing subfolder of the downloads path. Each test writes pictures into the StandIn data folder
 * with Publish, each one dated a number of days back, then calls update, getAll or a cancelled
 * update. The constructor resets the database with TestDatabase.Fresh, points
 * MySettings.WallPapersPath into the StandIn folder and leaves only two resolutions enabled, so
 * every test starts from the same settings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using YAWD.BL.Providers;
using YAWD.BL.Services;
using YAWD.Data;

namespace YAWD.Tests
{
    public class BingTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the URLs that StandIn puts into
        /// the settings are in place before the database reset and before any Bing instance is
        /// created.
        /// </summary>
        private readonly StandIn _standIn = new StandIn();
        private readonly string _downloads;

        public BingTests()
        {
            TestDatabase.Fresh();
            _downloads = Path.Combine(_standIn.Data, "downloads");
            MySettings.WallPapersPath = _downloads;
            var resolutions = ResolutionServices.GetResolutions();
            foreach (Resolution resolution in resolutions)
                resolution.Enabled = resolution.Name == "1920x1080" || resolution.Name == "1366x768";
            ResolutionServices.UpdateResolutions(resolutions);
        }

        public void Dispose()
        {
            _standIn.Dispose();
        }

        /// <summary>
        /// Each resolution becomes pictures/&lt;name&gt;_&lt;resolution&gt;.jpg, and its text is
        /// the name followed by the resolution, so a downloaded copy can be matched to its source.
        /// The write time is set daysAgo days back, and the paging test relies on these dates.
        /// </summary>
        private void Publish(string name, int daysAgo, params string[] resolutions)
        {
            foreach (var resolution in resolutions)
            {
                var file = _standIn.Write("pictures/" + name + "_" + resolution + ".jpg", name + resolution);
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddDays(-daysAgo));
            }
        }

        private string[] Downloaded()
        {
            // The names are sorted ordinally, so the comparison with the expected arrays does not
            // depend on file system order or culture.
            return Directory.GetFiles(Path.Combine(_downloads, "Bing")).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void UpdateDownloadsEachPictureInTheEnabledResolutionsOnce()
        {
            Publish("Lake", 1, "1920x1080", "1366x768", "800x600");
            Publish("Hill", 0, "1920x1080");
            var bing = new Bing();
            bing.Init();
            var imagesChanged = 0;
            bing.ImagesChanged += (sender, e) => imagesChanged++;
            // This is taken one second early, so the LastUpdated check still passes when update
            // stamps a time in the same second.
            var started = DateTime.Now.AddSeconds(-1);

            bing.update();

            // Three files are expected: Lake in both enabled resolutions and Hill in 1920x1080.
            // Lake_800x600 is left out because its resolution is disabled.
            Assert.Equal(new[] { "Hill_1920x1080.jpg", "Lake_1366x768.jpg", "Lake_1920x1080.jpg" }, Downloaded());
            Assert.Equal("Lake1366x768", File.ReadAllText(Path.Combine(_downloads, "Bing", "Lake_1366x768.jpg")));
            Assert.Equal(3, bing.Images.Count);
            Assert.Equal(1, imagesChanged);
            Assert.Equal(string.Empty, bing.CurrentImage);
            Assert.Equal(100, bing.Current);
            Assert.True(bing.LastUpdated >= started);

            // A second update must not overwrite a file that already exists, so the content
            // rewritten here has to survive.
            var kept = Path.Combine(_downloads, "Bing", "Hill_1920x1080.jpg");
            File.WriteAllText(kept, "local");
            bing.update();
            Assert.Equal("local", File.ReadAllText(kept));
        }

        [Fact]
        public void GetAllReachesThePicturesPastTheFirstPage()
        {
            // Ten pictures are dated 0 to 9 days back. update is expected to fetch only eight of
            // them and to leave out Picture9, the oldest. getAll then fetches the remaining two.
            for (var i = 0; i < 10; i++) Publish("Picture" + i, i, "1920x1080");
            var bing = new Bing();
            bing.Init();

            bing.update();
            Assert.Equal(8, Downloaded().Length);
            Assert.DoesNotContain("Picture9_1920x1080.jpg", Downloaded());

            bing.getAll();
            Assert.Equal(10, Downloaded().Length);
        }

        [Fact]
        public void CancelStopsBeforeTheRestOfThePictures()
        {
            for (var i = 0; i < 3; i++) Publish("Picture" + i, i, "1920x1080");
            var bing = new Bing();
            bing.Init();
            bing.CurrentImageChanged += (sender, e) =>
            {
                // Cancels as soon as a non-empty current image is reported. Without the emptiness
                // check, a change that clears the image name would also cancel.
                if (!string.IsNullOrEmpty(bing.CurrentImage)) bing.CancelAsync();
            };

            bing.update();

            // Only Picture0 is downloaded, so the cancellation takes effect before the next
            // picture.
            Assert.Equal(new[] { "Picture0_1920x1080.jpg" }, Downloaded());
        }
    }
}
