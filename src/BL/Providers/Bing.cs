/*
 * Downloads Bing's daily pictures into a Bing folder under the download path and reports its work
 * through three events, each raised by the setter of Current, CurrentImage or Images. Init must
 * run first: it fixes the folder, creates it and loads the pictures already there. Both update and
 * getAll go through Download, which pages through the archive's JSON answer, skips files already
 * on disk, and at the end reloads Images and stamps the last-update time. CancelAsync only sets a
 * volatile flag that Download checks between pictures and between pages, so the picture in
 * progress still gets all its resolutions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using YAWD.BL.Services;
using YAWD.Data;
using YAWD.Utils;

namespace YAWD.BL.Providers
{
    /// <summary>
    /// Downloads the pictures of Bing's daily-image archive, in each enabled resolution, into the
    /// Bing folder of the download path.
    /// </summary>
    public class Bing : IProvider
    {
        /// <summary>
        /// Pictures asked for per archive page; idx advances by this amount, so pages start at 0,
        /// 8, 16 and so on.
        /// </summary>
        private const int PageSize = 8;
        private string _rootFolder;
        private string _folder;
        private double _current;
        private string _currentImage;
        private IList<string> _images;
        /// <summary>
        /// Volatile so that a write made on another thread than Download's is seen by its loops.
        /// </summary>
        private volatile bool _cancel;

        public event EventHandler ProgressChanged;
        public event EventHandler CurrentImageChanged;
        public event EventHandler ImagesChanged;

        public double Current
        {
            get { return _current; }
            set
            {
                _current = value;
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string CurrentImage
        {
            get { return _currentImage; }
            set
            {
                _currentImage = value;
                CurrentImageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string LastDwImage { get; private set; }

        public IList<string> Images
        {
            get { return _images; }
            set
            {
                _images = value;
                ImagesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shares MySettings.LastUpdate, which Download sets when it ends, even after a cancel or a
        /// failed page.
        /// </summary>
        public DateTime LastUpdated => MySettings.LastUpdate;

        public string URL => Properties.Settings.Default.BingUrl;

        public void Init()
        {
            // Same download path as UcProvider: the Documents folder when none is set.
            _rootFolder = string.IsNullOrWhiteSpace(MySettings.WallPapersPath)
                ? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                : MySettings.WallPapersPath;
            _folder = Path.Combine(_rootFolder, Helpers.Providers.Bing.ToString());
            Directory.CreateDirectory(_folder);
            _images = Util.LoadImage(Helpers.Providers.Bing, _rootFolder);
            // Newest file by write time; with no pictures FirstOrDefault gives null, and
            // LastDwImage becomes an empty string.
            LastDwImage = _images.OrderByDescending(File.GetLastWriteTime).FirstOrDefault() ?? string.Empty;
        }

        public void update()
        {
            Download(false);
        }

        public void getAll()
        {
            Download(true);
        }

        public void CancelAsync()
        {
            _cancel = true;
        }

        /// <summary>
        /// Reads the archive page by page (only the newest page unless allPages) and downloads each
        /// picture in each enabled resolution that is not in the folder yet.
        /// </summary>
        private void Download(bool allPages)
        {
            // Cleared here so that a cancel from an earlier run does not stop this one.
            _cancel = false;
            // A null list counts as no resolutions: pages are still read, but nothing is
            // downloaded.
            var resolutions = ResolutionServices.GetEnabledResolutions() ?? new List<string>();
            var seen = new HashSet<string>();
            using (var client = new WebClient())
            {
                // The loop ends on a cancel, a failed page, a page with no new pictures, or after
                // the first page unless allPages.
                for (var idx = 0; !_cancel; idx += PageSize)
                {
                    var pageUrl = URL + "/HPImageArchive.aspx?format=js&idx=" + idx + "&n=" + PageSize;
                    JToken images;
                    try
                    {
                        // An answer without an "images" key gives null, which is treated below as
                        // an empty page.
                        images = JObject.Parse(client.DownloadString(pageUrl))["images"];
                    }
                    catch (Exception ex)
                    {
                        ex.LogException(pageUrl);
                        // A failed or unreadable page ends the whole run, but the steps after the
                        // loop still run.
                        break;
                    }
                    // The archive may answer the same pictures again past its end.
                    var urlBases = images == null
                        ? new List<string>()
                        : images.Select(image => (string)image["urlbase"]).Where(seen.Add).ToList();
                    if (urlBases.Count == 0) break;

                    for (var i = 0; i < urlBases.Count && !_cancel; i++)
                    {
                        // The name is the text after the first "id="; "/th?id=X_EN" gives "X_EN".
                        // Without "id=", IndexOf gives -1 and the name is the urlbase minus its
                        // first two characters.
                        var name = urlBases[i].Substring(urlBases[i].IndexOf("id=", StringComparison.Ordinal) + 3);
                        CurrentImage = name;
                        foreach (var resolution in resolutions)
                        {
                            var file = Path.Combine(_folder, name + "_" + resolution + ".jpg");
                            // An existing file is kept, so an update only fetches pictures and
                            // resolutions not yet on disk.
                            if (File.Exists(file)) continue;
                            try
                            {
                                // The address is the urlbase plus "_", the resolution and ".jpg",
                                // e.g. "/th?id=X" becomes "/th?id=X_1920x1080.jpg"; the local file
                                // uses only the part after "id=".
                                client.DownloadFile(URL + urlBases[i] + "_" + resolution + ".jpg", file);
                                LastDwImage = file;
                            }
                            catch (WebException)
                            {
                                // The archive lacks this resolution of the picture.
                                File.Delete(file);
                            }
                        }
                        // Percent within the current page: the 3rd of 8 pictures gives 37.5; it
                        // starts low again on each new page.
                        Current = (i + 1) * 100.0 / urlBases.Count;
                    }
                    if (!allPages) break;
                }
            }
            CurrentImage = string.Empty;
            // Reloaded from disk, so Images also holds files from earlier runs; the setter raises
            // ImagesChanged.
            Images = Util.LoadImage(Helpers.Providers.Bing, _rootFolder);
            MySettings.LastUpdate = DateTime.Now;
        }
    }
}
