/*
 * Extension methods that remove save states, battery saves and ROM entries from the application's
 * isolated storage, along with their thumbnails, and that create folders or delete files only when
 * needed. Each delete opens its own store handle and swallows any exception, so a failed delete
 * leaves files in place and the caller is not told. Missing paths are no-ops: a null or empty path
 * returns early, and DeleteIfExists checks FileExists first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using ImageTools;
using ImageTools.IO.Png;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using Telerik.Windows.Controls;

namespace vneslightmangopublic1.DB
{
    public static class SaveStateExtensions
    {
        /// <summary>
        /// The thumbnail file is deleted and the Thumbnail reference cleared only when deleteThumbs
        /// is true. An empty Path skips the thumbnail as well, even if ThumbnailPath is set.
        /// </summary>
        public static void Delete(this SaveState saveState, bool deleteThumbs = true)
        {
            try
            {
                if (string.IsNullOrEmpty(saveState.Path))
                    return;

                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    store.DeleteIfExists(saveState.Path);
                    if (deleteThumbs)
                    {
                        store.DeleteIfExists(saveState.ThumbnailPath);
                        saveState.Thumbnail = null;
                    }
                }
            }
            catch { }
        }

        public static void DeleteSRAM(this NesEntry entry)
        {
            if (string.IsNullOrEmpty(entry.FullSRAMFilePath))
                return;

            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Because the folder is created first, sav exists after this call even when
                    // there was no file to delete.
                    store.CreateDirectoryIfNotExists("sav");
                    store.DeleteIfExists(entry.FullSRAMFilePath);
                }
            }
            catch { }
        }

        public static void Delete(this NesEntry entry, bool deleteThumbs = true)
        {
            try
            {
                if (string.IsNullOrEmpty(entry.FullPath))
                    return;

                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The ROM file is deleted first. When deleteThumbs is set, the large and small
                    // thumbnail files are then removed and both properties set to null.
                    store.DeleteIfExists(entry.FullPath);
                    if (deleteThumbs)
                    {
                        store.DeleteIfExists(entry.FullThumbnailPath);
                        entry.Thumbnail = null;

                        store.DeleteIfExists(entry.FullSmallThumbnailPath);
                        entry.SmallThumbnail = null;
                    }
                }
            }
            catch { }
        }

        public static void CreateDirectoryIfNotExists(this IsolatedStorageFile storage, string directory)
        {
            if (!storage.DirectoryExists(directory))
            {
                storage.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Null or empty paths return at once, so callers can pass an unset thumbnail path without
        /// checking it first.
        /// </summary>
        public static void DeleteIfExists(this IsolatedStorageFile storage, string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            if (storage.FileExists(path))
            {
                storage.DeleteFile(path);
            }
        }


    }
}
