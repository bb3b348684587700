/*
 * Keeps two kinds of picture folders in Dal, tagged "Wallpaper" and "ScreenSaver", plus one list
 * of excluded image files. The add methods store a folder only when Dal reports no existing record
 * of that type. The random pickers gather png, jpg and jpeg files from every existing folder of
 * their type, including subfolders. They draw at random until they find a file that is not
 * excluded; both pickers check the same exclusion list.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using YAWD.Data;
using YAWD.Exceptions;

#endregion

namespace YAWD.BL.Services
{
    internal class WallPaperServices
    {
        #region Static Methods

        public static void AddIncludeFolder(string folderPath)
        {
            // A count of 0 means the folder is not stored yet, so adding the same path twice
            // leaves one record.
            if (GetIncludedFolder(folderPath, "Wallpaper") == 0)
                Dal.GetInstance.AddIncludeFolder(folderPath, "Wallpaper");
        }

        public static void AddScreenSaverFolder(string folderPath)
        {
            if (GetIncludedFolder(folderPath, "ScreenSaver") == 0)
                Dal.GetInstance.AddIncludeFolder(folderPath, "ScreenSaver");
        }

        public static void DeleteIncludedFolder(string folderPath)
        {
            Dal.GetInstance.DeleteIncludeFolder(folderPath, "Wallpaper");
        }

        public static void DeleteScreenSaverFolder(string folderPath)
        {
            Dal.GetInstance.DeleteIncludeFolder(folderPath, "ScreenSaver");
        }

        public static void AddExcludeWallPaper(string filePath)
        {
            Dal.GetInstance.AddExcludeWallpaper(filePath);
        }

        /// <summary>
        /// Returns the stored count for the path; the pickers treat any nonzero value as excluded.
        /// </summary>
        public static int GetExcludeWallPaper(string filePath)
        {
            return Dal.GetInstance.GetExcludeWallPaper(filePath);
        }

        private static int GetIncludedFolder(string folderPath, string foldertype)
        {
            return Dal.GetInstance.GetIncludeFolder(folderPath, foldertype);
        }

        /// <summary>
        /// Returns the Included Folder list.
        /// </summary>
        /// <returns>List of string of folders path.</returns>
        public static IList<string> GetIncludedFolders()
        {
            return Dal.GetInstance.GetIncludeFolders();
        }

        public static IList<string> GetScreenSaverFolders()
        {
            return Dal.GetInstance.GetScreenSaverFolders();
        }

        /// <summary>
        /// Gets the random wallpaper.
        /// </summary>
        public static string GetRandomWallpaper()
        {
            var finalList = new ArrayList();
            var folders = GetIncludedFolders();
            // Throws before any scanning when no folder is configured.
            if (folders == null || folders.Count == 0)
                throw new NoPictureFolderException("No Picure Folder Found." + Environment.NewLine +
                                                   "Please go to Options -> Manage Selection Folders");

            foreach (var folder in folders)
                if (Directory.Exists(folder))
                {
                    var dirInfo = new DirectoryInfo(folder);
                    finalList.AddRange(dirInfo.GetFiles("*.png", SearchOption.AllDirectories));
                    finalList.AddRange(dirInfo.GetFiles("*.jpg", SearchOption.AllDirectories));
                    finalList.AddRange(dirInfo.GetFiles("*.jpeg", SearchOption.AllDirectories));
                }

            // An excluded pick is dropped and another is drawn from the rest, so when every image
            // is excluded the result is empty, as for folders without images.
            // A new Random per call is seeded from the clock, so calls made very close
            // together can pick the same image.
            var rnd = new Random();
            while (finalList.Count > 0)
            {
                // The upper bound is exclusive: with 3 files the index is 0, 1 or 2.
                var index = rnd.Next(0, finalList.Count);
                var resultPath = ((FileInfo)finalList[index]).FullName;
                if (GetExcludeWallPaper(resultPath) == 0) return resultPath;
                // Removing the excluded file shrinks the list, so the loop ends after at most as
                // many draws as there were files.
                finalList.RemoveAt(index);
            }
            // Reached when the folders hold no images or every image is excluded.
            return string.Empty;
        }

        /// <summary>
        /// Gets the random screen saver.
        /// </summary>
        public static string GetRandomScreenSaver()
        {
            var finalList = new ArrayList();
            // Reads the folders tagged "ScreenSaver", not the wallpaper folders.
            var folders = GetScreenSaverFolders();
            if (folders == null || folders.Count == 0)
                throw new NoPictureFolderException("No Picure Folder Found." + Environment.NewLine +
                                                   "Please go to ScreenSaver -> Images Folder Path");

            foreach (var folder in folders)
                if (Directory.Exists(folder))
                {
                    var dirInfo = new DirectoryInfo(folder);
                    finalList.AddRange(dirInfo.GetFiles("*.png", SearchOption.AllDirectories));
                    finalList.AddRange(dirInfo.GetFiles("*.jpg", SearchOption.AllDirectories));
                    finalList.AddRange(dirInfo.GetFiles("*.jpeg", SearchOption.AllDirectories));
                }

            // Uses the same draw as GetRandomWallpaper, so the same clock seeding and exclusion
            // behaviour apply.
            var rnd = new Random();
            while (finalList.Count > 0)
            {
                var index = rnd.Next(0, finalList.Count);
                var resultPath = ((FileInfo)finalList[index]).FullName;
                // Screen saver picks are checked against the wallpaper exclusion list, so an image
                // excluded there is never shown here.
                if (GetExcludeWallPaper(resultPath) == 0) return resultPath;
                finalList.RemoveAt(index);
            }
            return string.Empty;
        }
        #endregion
    }
}
