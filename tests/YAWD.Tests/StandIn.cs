/*
 * Starts a WebStandIn server on a free loopback port with a temp Data folder. It points the Bing,
 * update feed, news, IP and notify URLs in the application settings at that server. Tests place
 * files with Write, and Dispose stops the server and deletes the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace YAWD.Tests
{
    /// <summary>
    /// The web stand-in on a free 127.0.0.1 port with a temp data folder, and the settings pointed at it.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        public readonly string Data = Directory.CreateTempSubdirectory("YAWD.StandIn.").FullName;
        private readonly WebStandIn.WebStandIn _server;

        public StandIn()
        {
            // Port 0 makes the system choose a free port. The probe is stopped before the server
            // starts, which releases the port for the server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new WebStandIn.WebStandIn(root + "/", Data);
            _server.Start();
            var settings = Properties.Settings.Default;
            settings["BingUrl"] = root;
            settings["UpdateFeedUrl"] = root + "/feeds/posts/default";
            settings["NewsServiceUrl"] = root + "/news";
            settings["IpServiceUrl"] = root + "/ip";
            settings["NotifyEventUrl"] = root + "/notify";
        }

        /// <summary>
        /// Creates any missing parent folders and returns the full path, which tests compare
        /// against.
        /// </summary>
        public string Write(string relativePath, string text)
        {
            var path = Path.Combine(Data, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(Data, true);
        }
    }
}
