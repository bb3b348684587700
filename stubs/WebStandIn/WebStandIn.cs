// WebStandIn: a stand-in for the program's web service and Bing's picture archive, for tests and local runs.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace WebStandIn
{
    public sealed class WebStandIn : IDisposable
    {
        private const string Text = "text/plain; charset=utf-8";
        private const string Json = "application/json; charset=utf-8";
        private static readonly object LogLock = new object();
        private static readonly Regex Resolution = new Regex(@"^\d+x\d+$");
        private readonly string prefix;
        private readonly string basePath;
        private readonly string dataFolder;
        private readonly HttpListener listener = new HttpListener();
        private Task loop;

        public WebStandIn(string prefix, string dataFolder)
        {
            this.prefix = prefix;
            this.dataFolder = dataFolder;
            basePath = prefix.Substring(prefix.IndexOf('/', prefix.IndexOf("://", StringComparison.Ordinal) + 3));
        }

        public void Start()
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            loop = Task.Run(Loop);
        }

        public void Dispose()
        {
            listener.Close(); // Ends the loop: GetContextAsync throws and Loop returns quietly.
            loop?.Wait(TimeSpan.FromSeconds(5));
        }

        private async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // The listener was stopped.
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var (status, contentType, body) = Answer(context.Request);
                Send(context, status, contentType, body);
            }
            catch (Exception ex)
            {
                try
                {
                    Send(context, 500, Text, Encoding.UTF8.GetBytes(ex.Message));
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        private (int, string, byte[]) Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            path = path.StartsWith(basePath, StringComparison.Ordinal) ? path.Substring(basePath.Length) : path;
            var query = request.QueryString;
            switch (request.HttpMethod == "GET" ? path.Trim('/').ToLowerInvariant() : "")
            {
                case "ip":
                    return (200, Text, Encoding.UTF8.GetBytes(request.RemoteEndPoint.Address.ToString()));
                case "notify":
                    lock (LogLock)
                    {
                        Directory.CreateDirectory(dataFolder);
                        string line = Clean(query["event"]) + "\t" + Clean(query["ip"]);
                        File.AppendAllLines(Path.Combine(dataFolder, "notifications.log"), new[] { line });
                    }
                    return (200, Text, Array.Empty<byte>());
                case "news":
                    return (200, Json, Encoding.UTF8.GetBytes(News(Number(query["id"], 0))));
                case "feeds/posts/default":
                    return (200, "application/atom+xml; charset=utf-8", Encoding.UTF8.GetBytes(Feed()));
                case "hpimagearchive.aspx":
                    // Past the last picture this stub answers an empty images list, whereas Bing's
                    // archive reaches back only a short span of days and answers its oldest
                    // pictures again for a larger idx, which the seen set in Bing.Download filters
                    // out.
                    return (200, Json, Archive(Number(query["idx"], 0), Math.Min(Number(query["n"], 1), 8)));
                case "th" when Picture(query["id"]) is string file:
                    return (200, "image/jpeg", File.ReadAllBytes(file));
                default:
                    return (404, Text, Array.Empty<byte>());
            }
        }

        private static string Clean(string value)
        {
            return (value ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        private static int Number(string value, int fallback)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : fallback;
        }

        private static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private string News(int lastId)
        {
            string folder = Path.Combine(dataFolder, "news");
            string best = "";
            int bestId = lastId;
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : Array.Empty<string>())
            {
                string text = File.ReadAllText(file);
                try
                {
                    using var document = JsonDocument.Parse(text);
                    foreach (var property in document.RootElement.EnumerateObject())
                    {
                        if (string.Equals(property.Name, "Id", StringComparison.OrdinalIgnoreCase) && property.Value.TryGetInt32(out int id) && id > bestId)
                        {
                            bestId = id;
                            best = text;
                        }
                    }
                }
                catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException)
                {
                    // A file that is not a JSON object is no news.
                }
            }
            return best;
        }

        private string Feed()
        {
            XNamespace atom = "http://www.w3.org/2005/Atom";
            string versionFile = Path.Combine(dataFolder, "version.txt");
            var feed = new XElement(atom + "feed",
                new XElement(atom + "id", "urn:webstandin:releases"),
                new XElement(atom + "title", "WebStandIn releases"),
                new XElement(atom + "updated", Date(DateTime.UtcNow)));
            if (File.Exists(versionFile))
            {
                string version = File.ReadAllText(versionFile).Trim();
                DateTime updated = File.GetLastWriteTimeUtc(versionFile);
                feed.Add(new XElement(atom + "entry",
                    new XElement(atom + "id", "urn:webstandin:release:" + Uri.EscapeDataString(version)),
                    new XElement(atom + "title", version),
                    new XElement(atom + "updated", Date(updated)),
                    new XElement(atom + "link", new XAttribute("rel", "alternate"), new XAttribute("href", prefix + "download"))));
            }
            return new XDeclaration("1.0", "utf-8", null) + "\n" + feed;
        }

        private static string Date(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        private byte[] Archive(int skip, int take)
        {
            string folder = Path.Combine(dataFolder, "pictures");
            var files = Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles("*.jpg") : Array.Empty<FileInfo>();
            var images = files
                .Select(f => new { File = f, Stem = Path.GetFileNameWithoutExtension(f.Name) })
                .Where(f => f.Stem.LastIndexOf('_') > 0 && Resolution.IsMatch(f.Stem.Substring(f.Stem.LastIndexOf('_') + 1)))
                .GroupBy(f => f.Stem.Substring(0, f.Stem.LastIndexOf('_')), StringComparer.Ordinal)
                .Select(g => new { Name = g.Key, Newest = g.Max(f => f.File.LastWriteTimeUtc) })
                .OrderByDescending(g => g.Newest)
                .ThenBy(g => g.Name, StringComparer.Ordinal)
                .Skip(skip)
                .Take(take)
                .Select(g => new
                {
                    startdate = g.Newest.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                    urlbase = "/th?id=" + g.Name,
                    title = g.Name
                })
                .ToList();
            return JsonSerializer.SerializeToUtf8Bytes(new { images });
        }

        private string Picture(string id)
        {
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(new[] { '/', '\\', ':' }) >= 0 || id.Contains(".."))
            {
                return null;
            }
            string file = Path.Combine(dataFolder, "pictures", id);
            return File.Exists(file) ? file : null;
        }
    }
}
