/*
 * Imports NES ROMs into isolated storage and reports the results. A downloaded file is handled in
 * one of two ways: a bare .nes file is moved into the temp folder, and an archive is extracted
 * there. Each temp file then goes through AddSingleNesFile, which checks its iNES header, moves it
 * into roms and adds a cache entry. The outcome for each file reaches the stored callback as a
 * ROMState. IsBusy, Progress and Status raise change notifications for binding, and other members
 * clean storage, copy the bundled nesgames.zip into roms, remove entries of type Zip and show
 * import results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Eltenia.Archive;
using Eltenia.Util;
using Telerik.Windows.Controls;
using vNESLight.Misc;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Xna.Framework;
using vneslightmangopublic1.Controls;
using vneslightmangopublic1.Model;

namespace vneslightmangopublic1.DB
{
    public class NESZipFileHandler : ObservableObject
    {
        /// <summary>
        /// Set by each import and invoked when that import ends; starting another import overwrites
        /// it.
        /// </summary>
        private Action<bool, string, List<ROMState>> _filesAddedCallback;

        public const string ProgressPropertyName = "Progress";
        private int _progress = 0;
        public int Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                // Equal values return early, so no change notification fires for them; IsBusy and
                // Status follow the same rule.
                if (_progress == value)
                    return;
                _progress = value;
                RaisePropertyChanged(ProgressPropertyName);
            }
        }


        public const string IsBusyPropertyName = "IsBusy";
        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                RaisePropertyChanged(IsBusyPropertyName);
            }
        }

        public const string StatusPropertyName = "Status";
        private string _status;
        public string Status
        {
            get
            {
                return _status;
            }

            set
            {
                if (_status == value)
                    return;
                _status = value;
                RaisePropertyChanged(StatusPropertyName);
            }
        }

        public static void DisplayROMStateStatus(List<ROMState> filesAdded)
        {
            // A null list and an empty list both get the same message.
            if (filesAdded == null)
            {
                RadMessageBox.Show("Error", MessageBoxButtons.OK, "No files were found :(");
                return;
            }

            if (filesAdded.Count == 0)
            {
                RadMessageBox.Show("Error", MessageBoxButtons.OK, "No files were found :(");
                return;
            }

            if (filesAdded.Count == 1)
            {
                var item = filesAdded[0];
                // The title stays Error unless the file was added; the message is a format string
                // with {0} for the name, e.g. a duplicate x.nes reads "Unable to add x.nes
                // (duplicate)."
                var message = "";
                var title = "Error";
                if (item.IsOk)
                {
                    message = "{0} was added successfully.";
                    title = "Game added";
                }
                else if (item.IsInvalid)
                {
                    message = "Unable to add {0} (invalid header).";
                }
                else if (item.IsDuplicate)
                {
                    message = "Unable to add {0} (duplicate).";
                }
                else if (item.IsUnknown)
                {
                    message = "There was an unknown error while adding {0}.";
                }
                message = string.Format(message, item.Name);
                RadMessageBox.Show(title, MessageBoxButtons.OK, message);
                return;
            }

            // Two or more results go to a ROMStateViewer, which is created and shown on the UI
            // thread through the dispatcher.
            DispatcherHelper.UIDispatcher.BeginInvoke(() =>
            {
                var viewer = new ROMStateViewer();
                viewer.Load(filesAdded);
                viewer.Show();
            });
        }

        /// <summary>
        /// Deletes every file in the storage root except nesdbv1.sdf, creating roms if it is
        /// absent. It then deletes every file in roms whose name is not the FileName of some NesDB
        /// entry.
        /// </summary>
        public static void CleanUpROMAndRootStorage()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var files = storage.GetFileNames();
                if (!storage.DirectoryExists("roms"))
                    storage.CreateDirectory("roms");
                // GetFileNames returns bare names, so they are compared with FileName directly and
                // joined with roms again for deletion.
                var romFileNames = storage.GetFileNames("roms/*");
                var romNames = DBHelper.NesDB.NesEntries.Select(n => n.FileName).ToList();
                foreach (var path in files)
                {
                    if (path == "nesdbv1.sdf")
                        continue;
                    storage.DeleteFile(path);
                }

                foreach (var path in romFileNames)
                {
                    if(!romNames.Contains(path))
                        storage.DeleteFile(System.IO.Path.Combine("roms", path));
                }
            }
        }

        public void AddDataBaseEntriesFromWebZipRewritten(string filePath, Action<bool, string, List<ROMState>> filesAddedCallback)
        {
            IsBusy = true;
            // The extension is the text after the last dot in lower case, e.g. games/Mario.NES
            // gives nes; a path with no dot gives none.
            var index = filePath.LastIndexOf(".");
            var extension = index == -1 ? "none" : filePath.Substring(index+1).ToLowerInvariant();
            // Stored so that DecompressCompleted can reach it after the archive path returns.
            _filesAddedCallback = filesAddedCallback;
            if (extension == "nes")
            {
                var files = new List<ROMState>();
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    var fileName = System.IO.Path.GetFileName(filePath);
                    var tempPath = System.IO.Path.Combine("temp", fileName);
                    storage.CreateDirectoryIfNotExists("temp");
                    // AddSingleNesFile expects a bare name inside temp, so the file is moved there
                    // first.
                    storage.MoveFile(filePath, tempPath);
                    var state = AddSingleNesFile(storage, fileName);
                    files.Add(new ROMState(fileName,state));
                }
                // IsBusy is cleared before the callback runs, here and in both outcomes of
                // DecompressCompleted.
                IsBusy = false;
                if (_filesAddedCallback != null)
                    _filesAddedCallback(true, string.Empty, files);
                return;
            }

            var archive = new ArchiveManager();
            archive.DecompressCompleted += DecompressCompleted;
            // Any file not ending in .nes is treated as an archive and extracted into temp;
            // DecompressCompleted finishes the import.
            archive.ExtractArchive(filePath, "temp",true);
        }

        void DecompressCompleted(object sender, DecompressCompletedEventArgs e)
        {
            var files = new List<ROMState>();
            if (e.Success)
            {
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!storage.DirectoryExists("roms"))
                        storage.CreateDirectory("roms");
                    // Only top-level files in temp are processed, and each is recorded with its
                    // own status.
                    var paths = storage.GetFileNames("temp/*");
                    foreach (var path in paths)
                    {
                        var state = AddSingleNesFile(storage, path);
                        files.Add(new ROMState(path, state));
                    }
                }
                IsBusy = false;
                if (_filesAddedCallback != null)
                    _filesAddedCallback(true, string.Empty, files);
            }
            else
            {
                IsBusy = false;
                // On failure the callback gets false, a message and a null list instead of
                // results.
                if(_filesAddedCallback != null)
                    _filesAddedCallback(false, "Unable to extract files.", null);
            }
        }

        /// <summary>
        /// fileName is a bare name inside "temp"; the temp file is always moved or deleted, so
        /// "temp" does not keep it.
        /// </summary>
        private ROMStateStatus AddSingleNesFile(IsolatedStorageFile storage, string fileName, bool ignoreDuplicateFiles = true)
        {
            var temp = System.IO.Path.Combine("temp", fileName);
            storage.CreateDirectoryIfNotExists("roms");
            storage.CreateDirectoryIfNotExists("temp");
            var copyPath = System.IO.Path.Combine("roms", fileName);
            // With the default of ignoring duplicates, an existing file of that name in roms makes
            // the result Duplicate and discards the temp copy.
            if (storage.FileExists(copyPath))
            {
                if (ignoreDuplicateFiles)
                {
                    storage.DeleteFile(temp);
                    return ROMStateStatus.Duplicate;
                }
                var count = 0;
                // Otherwise a numeric suffix is tried until free, e.g. "roms/x.nes-0", then "-1".
                var newName = string.Format("{0}-{1}", copyPath, count);
                while (storage.FileExists(newName))
                {
                    count++;
                    newName = string.Format("{0}-{1}", copyPath, count);
                }
                copyPath = newName;
            }

            var checker = new INESHeaderChecker();
            var valid = false;
            // The header is read from the temp copy, and the stream is closed before the file is
            // moved.
            using (var file = storage.OpenFile(temp, FileMode.Open))
            {
                valid = checker.IsValid(file);
            }
            if (valid)
            {
                storage.MoveFile(temp, copyPath);
                // The cache entry is built from fileName, and its full path and short names are
                // derived from it by NesEntry helpers.
                App.Locator.NESEntriesCache.Add(new NesEntry { FileName = fileName, FullPath = NesEntry.GetFullPath(fileName), Type = "IsoFile", PlayCount = 0, ShortName = NesEntry.GetShortName(fileName), OriginalShortName = NesEntry.GetShortName(fileName) });
                return ROMStateStatus.OK;
            }
            storage.DeleteFile(temp);
            return ROMStateStatus.InvalidHeader;
        }


        /// <summary>
        /// Copies each file entry of a zip stream into roms unless a file of that name is already
        /// there, and returns one line per copied entry. Any exception makes it return null.
        /// </summary>
        private List<string> ReadWebZipFile(IsolatedStorageFile storage, Stream stream)
        {
            try
            {
                var added = new List<string>();
                using (ZipFile zipFile = new ZipFile(stream))
                {
                    foreach (ZipEntry entry in zipFile)
                    {
                        if (entry.IsFile)
                        {
                            var fileName = System.IO.Path.Combine("roms", entry.Name);
                            if (!storage.FileExists(fileName))
                            {
                                using (var inputStream = zipFile.GetInputStream(entry))
                                {
                                    using (var isoFile = storage.CreateFile(fileName))
                                    {
                                        StreamUtils.Copy(inputStream, isoFile, new byte[8096]);
                                        //Check the header to verify the file is a valid ROM
                                        var checker = new INESHeaderChecker();
                                        // The copy leaves the stream at its end, so the position
                                        // is reset before the header check reads from the start.
                                        isoFile.Position = 0;
                                        var valid = checker.IsValid(isoFile);
                                        if (valid)
                                        {
                                            // Only files with a valid header get a NesEntry; an
                                            // invalid file stays in roms and is listed with a
                                            // note.
                                            DBHelper.NesDB.NesEntries.InsertOnSubmit(new NesEntry { FileName = entry.Name, Type = "IsoFile" });
                                            added.Add(entry.Name);
                                        }
                                        else
                                            added.Add(entry.Name + "(Not added) - Invalid header");
                                    }
                                }
                            }
                        }
                    }
                }
                // All inserts are committed in a single SubmitChanges after the loop.
                DBHelper.SubmitChanges();
                return added;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void RemoveEmbeddedZipRoms()
        {
            // Only entries of type Zip are removed, and HasChanged is set on NesDB after the
            // commit.
            var roms = from n in DBHelper.NesDB.NesEntries where n.Type == "Zip" select n;
            DBHelper.NesDB.NesEntries.DeleteAllOnSubmit(roms);
            DBHelper.SubmitChanges();
            DBHelper.NesDB.HasChanged = true;
        }

        public void CreateDataBaseEntriesFromEmbeddedZip(bool addRecent = true)
        {
            // The bundled archive is opened from the app package, and a null stream ends the
            // method with nothing added.
            var stream = TitleContainer.OpenStream("nesgames.zip");
            if (stream == null)
                return;

            var service = App.Locator.NESItem.NESItemDataService;
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (ZipFile zipFile = new ZipFile(stream))
                {
                    storage.CreateDirectoryIfNotExists("roms");
                    foreach (ZipEntry entry in zipFile)
                    {
                        if (entry.IsFile)
                        {
                            var fileName = System.IO.Path.Combine("roms", entry.Name);
                            // Files already in roms are skipped, so repeated calls add nothing
                            // twice.
                            if (!storage.FileExists(fileName))
                            {
                                using (var inputStream = zipFile.GetInputStream(entry))
                                {
                                    using (var isoFile = storage.CreateFile(fileName))
                                    {
                                        StreamUtils.Copy(inputStream, isoFile, new byte[8096]);
                                        var newEntry = new NesEntry
                                            {
                                                FileName = entry.Name, Type = "IsoFile",
                                                ShortName = NesEntry.GetShortName(entry.Name),
                                                OriginalShortName = NesEntry.GetShortName(entry.Name),
                                                PlayCount = 0,
                                                FullPath = NesEntry.GetFullPath(entry.Name)
                                            };
                                        // Each new file is added through the data service; with
                                        // addRecent it also goes into the recently played list.
                                        service.AddEntry(newEntry);
                                        //Add a recent entry so the list has one at start
                                        if(addRecent)
                                            service.AddRecentlyPlayed(newEntry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The recent list is saved once, after all entries have been added.
            if(addRecent)
                service.SaveRecentList();
        }

        public class NESZipFileHandlerException : Exception
        {
            /// <summary>
            /// Holds the reason for the exception; the private setter fixes it at construction.
            /// </summary>
            public NESFileHandlerErrors Error { get; private set; }

            public NESZipFileHandlerException(NESFileHandlerErrors error)
            {
                Error = error;
            }
        }

        public enum NESFileHandlerErrors
        {
            NotZipFile,
            InvalidHeader,
        }
    }
}
