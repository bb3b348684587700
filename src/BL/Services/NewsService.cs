/*
 * CheckVersion reads the feed at the configured update URL and treats the title of its first item
 * as a version number. It returns that item only when the version is newer than the running app;
 * any error is logged and gives null, and the reader is closed in every case. GetLastNews turns an
 * id string into a number and asks Util for the latest news.
 */
#region

using System;
using System.ServiceModel.Syndication;
using System.Xml;
using YAWD.Data;
using YAWD.Utils;

#endregion

namespace YAWD.BL.Services
{
    internal class NewsService
    {
        #region Static Methods

        public static SyndicationItem CheckVersion()
        {
            XmlReader reader = null;
            try
            {
                Version newVersion = null;
                SyndicationItem newVersionItem = null;
                reader = XmlReader.Create(
                    Properties.Settings.Default.UpdateFeedUrl);
                var feed =
                    SyndicationFeed.Load(reader);
                if (feed != null)
                    foreach (SyndicationItem item in feed.Items)
                    {
                        // Only the first item is read; a title that does not parse as a Version
                        // throws, so the catch returns null.
                        newVersion = new Version(item.Title.Text);
                        newVersionItem = item;
                        break;
                    }

                var ver = Util.GetAppVersion();

                if (newVersion != null && (ver != null && newVersion.CompareTo(ver) > 0)) return newVersionItem;
                return null;
            }
            catch (Exception ex)
            {
                ex.LogException("NoParams");
                return null;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Gets the last news.
        /// </summary>
        internal static News GetLastNews(string id)
        {
            var newsId = 0;
            // A blank or non-numeric id leaves newsId at 0, because TryParse writes 0 when it
            // fails.
            if (!string.IsNullOrWhiteSpace(id)) int.TryParse(id, out newsId);

            return Util.GetLatestNews(newsId);
        }
        #endregion
    }
}
