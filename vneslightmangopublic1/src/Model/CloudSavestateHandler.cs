using System;
using System.Linq;
using System.Text;
using System.IO.IsolatedStorage;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using vneslightmangopublic1.Controls;
using System.Windows;
using Telerik.Windows.Controls;
using System.Globalization;
using vneslightmangopublic1.DB;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Live;
using GalaSoft.MvvmLight.Messaging;

namespace vneslightmangopublic1.Model
{
    public class CloudSavestateHandler
    {
        /// <summary>
        /// file extension for the backup
        /// </summary> 
        public const string Extension = ".zip.txt";
        /// <summary>
        /// file name for the backup
        /// </summary>
        public string FileName = "states.txt";

        public string GetFullPath()
        {
            return Path.Combine("archivetemp", FileName);
        }
        /// <summary>
        /// Size of the archive
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// False when the archive cannot be read or an entry cannot be written; the entries
        /// written before the failure stay.
        /// </summary>
        public bool DecompressSavestates(string path)
        {
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The sav folder must exist before its entries can be created, since opening a
                    // file in isolated storage does not create missing folders.
                    store.CreateDirectoryIfNotExists("archivetemp");
                    store.CreateDirectoryIfNotExists("sav");

                    // A missing archive is not an error: nothing is written and the method still
                    // returns true.
                    if (store.FileExists(path))
                    {
                        // Directory entries are skipped, and each file entry overwrites any
                        // existing file of the same name, because FileMode.Create truncates it.
                        using (IsolatedStorageFileStream file = store.OpenFile(path, FileMode.Open))
                        using (ZipFile zipFile = new ZipFile(file))
                            foreach (ZipEntry entry in zipFile)
                                if(entry.IsFile)
                                    using (Stream stream = zipFile.GetInputStream(entry))
                                    using (IsolatedStorageFileStream output = store.OpenFile(entry.Name, FileMode.Create))
                                        StreamUtils.Copy(stream, output, new byte[8096]);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private string GenerateFileName(bool states, bool thumbs, bool roms)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("vNES-");
            var now = DateTime.Now;
            // Only the en-US culture gets the month first; every other culture gets the day first,
            // and both are followed by hour and minute.
            if (CultureInfo.CurrentCulture.Name == "en-US")
            {
                builder.Append(now.ToString("MM.dd.yy_HH.mm"));
            }
            else
            {
                builder.Append(now.ToString("dd.MM.yy_HH.mm"));
            }

            // Flags follow in a fixed order, so states and thumbnails without ROMs give a name
            // ending in [s][t].zip.txt.
            if (states)
            {
                builder.Append("[s]");
            }

            if (thumbs)
            {
                builder.Append("[t]");
            }

            if (roms)
            {
                builder.Append("[r]");
            }

            builder.Append(Extension);
            return builder.ToString();
        }

        public bool CompressSavestates(bool states = true, bool thumbs = true, bool roms = false)
        {
            // With nothing chosen, no archive is made and FileName stays as it was.
            if (!states && !thumbs && !roms)
            {
                return false;
            }

            FileName = GenerateFileName(states, thumbs, roms);
            string fullFileName = GetFullPath();
            bool success = false;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists("archivetemp"))
                {
                    store.CreateDirectory("archivetemp");
                }

                if (!store.DirectoryExists("sav"))
                {
                    store.CreateDirectory("sav");
                }

                // An archive with the same name, which happens when two backups run within one
                // minute, is removed first.
                if (store.FileExists(fullFileName))
                {
                    store.DeleteFile(fullFileName);
                }

                try
                {
                    using (var file = store.OpenFile(fullFileName, FileMode.Create))
                    using (ZipOutputStream zipFile = new ZipOutputStream(file))
                    {
                        // Each requested folder is packed; the backup succeeds when any of them
                        // held files.
                        if (states)
                        {
                            success = BackupFolder(store, zipFile, "sav");
                        }

                        if (thumbs)
                        {
                            // BackupFolder comes before the || so it runs even when an earlier
                            // folder already succeeded; reversing the operands would skip it.
                            success = BackupFolder(store, zipFile, "thumb") || success;
                        }

                        if (roms)
                        {
                            success = BackupFolder(store, zipFile, "roms") || success;
                        }

                        // Finished first, so the size counts the archive's closing directory.
                        zipFile.Finish();
                        // Integer division gives whole kilobytes rounded down, so a 3000-byte
                        // archive records a Size of 2.
                        Size = zipFile.Length / 1024;
                    }
                }
                catch (Exception e)
                {
                    // Any failure while writing, including one inside a folder's file, reports
                    // false and shows the message; the partly written archive is left in place.
                    success = false;
                    RadMessageBox.Show("error", MessageBoxButtons.OK, "Unable to zip up the save files\n\n" + e.Message);
                }
            }

            return success;
        }

        private bool BackupFolder(IsolatedStorageFile storage, ZipOutputStream zipFile, string folder)
        {
            // GetFileNames returns bare names matching the pattern, without the folder, so each
            // one is combined with the folder below.
            var files = storage.GetFileNames(folder + "/*");
            // An empty folder adds nothing to the archive and reports false, which is how the
            // caller tells whether anything was backed up.
            if (files.Length == 0)
            {
                return false;
            }

            foreach (var fileInFolder in files)
            {
                string fileInStore = Path.Combine(folder, fileInFolder);
                using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileInStore, FileMode.Open))
                {
                    // The entry name keeps the folder prefix, which is the path
                    // DecompressSavestates writes the file back to.
                    var entry = new ZipEntry(fileInStore);
                    entry.DateTime = DateTime.Now;
                    // Size is set before PutNextEntry so that the entry header carries the length
                    // of the file.
                    entry.Size = fileStream.Length;
                    zipFile.PutNextEntry(entry);
                    StreamUtils.Copy(fileStream, zipFile, new byte[8096]);
                    zipFile.CloseEntry();
                }
            }
            return true;
        }
    }
}
