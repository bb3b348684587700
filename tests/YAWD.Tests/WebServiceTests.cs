/*
 * Checks the services that call web endpoints, plus a few Util helpers. StandIn points every URL
 * in the settings at a local server whose content each test sets by writing files. The tests cover
 * the IP lookup and its cache in the configuration table, the news and version checks that return
 * only newer entries, event notification, the list of a provider's pictures, duration units and
 * exception logging.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using YAWD.BL.Helpers;
using YAWD.BL.Services;
using YAWD.Utils;

namespace YAWD.Tests
{
    public class WebServiceTests : IDisposable
    {
        private readonly StandIn _standIn = new StandIn();

        public void Dispose()
        {
            _standIn.Dispose();
        }

        [Fact]
        public void GetIpAsksTheEchoOnceAndKeepsTheStoredIp()
        {
            var dal = TestDatabase.Fresh();

            // The first GetIp returns the loopback address and stores it under the IP key. Once a
            // different value is stored, GetIp returns that value without asking the service
            // again.
            Assert.Equal("127.0.0.1", dal.GetIp());
            Assert.Equal("127.0.0.1", dal.GetConfiguration("IP"));

            dal.AddConfiguration("IP", "198.51.100.7");
            Assert.Equal("198.51.100.7", dal.GetIp());
        }

        [Fact]
        public void GetLastNewsReturnsOnlyNewerNews()
        {
            _standIn.Write("news/1.json", "{\"Id\":1,\"Title\":\"Old\",\"Link\":\"http://127.0.0.1/1\"}");
            _standIn.Write("news/2.json", "{\"Id\":2,\"Title\":\"New\",\"Link\":\"http://127.0.0.1/2\"}");

            // A blank last id counts as nothing seen, so the newest item, id 2, comes back. With a
            // last id of 2 nothing is newer, so the result is null.
            var news = NewsService.GetLastNews(" ");
            Assert.Equal(2, news.Id);
            Assert.Equal("New", news.Title);
            Assert.Null(NewsService.GetLastNews("2"));
        }

        [Fact]
        public void CheckVersionReturnsOnlyANewerRelease()
        {
            // 99.0.0 is above the app's own version, so CheckVersion returns it. Writing the app's
            // own version instead makes CheckVersion return null.
            _standIn.Write("version.txt", "99.0.0");
            Assert.Equal("99.0.0", NewsService.CheckVersion().Title.Text);

            _standIn.Write("version.txt", Util.GetAppVersion().ToString());
            Assert.Null(NewsService.CheckVersion());
        }

        [Fact]
        public void NotifyEventReachesTheWebService()
        {
            TestDatabase.Fresh();

            Util.NotifyEvent("Bing");

            // The expected log line is the event name and the IP stored by the fresh database,
            // separated by a tab.
            Assert.Equal("Bing\t127.0.0.1", File.ReadAllText(Path.Combine(_standIn.Data, "notifications.log")).Trim());
        }

        [Fact]
        public void LoadImageListsOnlyThePicturesOfThatProvider()
        {
            var jpg = _standIn.Write("Bing/a.jpg", "");
            var png = _standIn.Write("Bing/b.PNG", "");
            _standIn.Write("Bing/notes.txt", "");
            _standIn.Write("Other/c.jpg", "");

            // Only pictures in the provider's own subfolder are listed, and extensions match
            // regardless of case, as b.PNG shows. A missing folder gives an empty result.
            Assert.Equal(new[] { jpg, png }, Util.LoadImage(Providers.Bing, _standIn.Data).OrderBy(file => file, StringComparer.Ordinal));
            Assert.Empty(Util.LoadImage(Providers.Bing, Path.Combine(_standIn.Data, "none")));
        }

        [Fact]
        public void GetDurationFollowsTheUnit()
        {
            Assert.Equal(TimeSpan.FromSeconds(3), Util.GetDuration(3, Units.Seconds));
            Assert.Equal(TimeSpan.FromMinutes(3), Util.GetDuration(3, Units.Minutes));
            Assert.Equal(TimeSpan.FromHours(3), Util.GetDuration(3, Units.Hours));
            Assert.Equal(TimeSpan.FromDays(3), Util.GetDuration(3, Units.Days));
        }

        [Fact]
        public void LogExceptionAppendsTheErrorAndItsParameters()
        {
            // A new GUID tells this run's entries apart from earlier entries in the shared log
            // file.
            var marker = Guid.NewGuid().ToString();

            new InvalidOperationException("failed " + marker).LogException("param " + marker);

            // The log file keeps earlier entries, so the test looks for its own lines with
            // Contains.
            var log = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Yawd", "Yawd.log"));
            Assert.Contains("failed " + marker + Environment.NewLine, log);
            Assert.Contains("Params : param " + marker, log);
        }
    }
}
