/*
 * Connects to SkyDrive through Live Connect: sign-in, folder browsing, folder creation, upload,
 * and downloads into the isolated storage folder archivetemp. Once the sign-in button reports a
 * connected session, a client is built and the root folder is listed. Folder listings are cached
 * by path and copied into CurrentData, while CurrentFolder and LastFolder track where browsing is.
 * Each async call attaches its completed handler and passes its callback as user state; the
 * handler detaches itself, unpacks the callback and reports back. CanDownload is cleared while a
 * listing or a ROM download runs and is set again when it ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using Microsoft.Live;
using Microsoft.Live.Controls;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using vneslightmangopublic1.DB;

namespace vneslightmangopublic1.Model
{
    public class SkydriveDataService : ObservableObject
    {
        private const string CanDownloadPropertyName = "CanDownload";
        /// <summary>
        /// Path of the root listing; the root gets no "[..]" entry, and LastFolder starts here.
        /// </summary>
        private const string RootFolder = "/me/skydrive/files";
        private SignInButton _signInButton;
        private LiveConnectSession _session;
        private bool _canDownload;
        /// <summary>
        /// Maps a listed path to its entries, including the "[..]" entry; only RefreshCurrentFolder
        /// removes an entry.
        /// </summary>
        private Dictionary<string, ObservableCollection<SkydriveData>> _dataCache;
        private LiveConnectClient _client;
        /// <summary>
        /// Holds the callback of the latest ListFolder call that went to the server; a newer call
        /// replaces it, and it is cleared once it has been invoked.
        /// </summary>
        private Action<bool, string> _listFolderCallback;
        /// <summary>
        /// Empty until vNESLightFolderExists finds or creates the folder; after that the id is
        /// reused and the lookup is skipped.
        /// </summary>
        private string vNESLightFolderId = string.Empty;

        public SignInButton SignInButton
        {
            get
            {
                return this._signInButton;
            }
        }

        public bool IsConnected
        {
            get;
            private set;
        }

        /// <summary>
        /// Raises the change notification only when the value really changes.
        /// </summary>
        public bool CanDownload
        {
            get
            {
                return this._canDownload;
            }
            set
            {
                if (this._canDownload == value)
                {
                    return;
                }
                this._canDownload = value;
                this.RaisePropertyChanged(CanDownloadPropertyName);
            }
        }

        /// <summary>
        /// Folder last listed successfully without a refresh; a failed listing falls back to it,
        /// and a new folder uses it as the parent of its "[..]" entry.
        /// </summary>
        public string LastFolder
        {
            get;
            private set;
        }

        /// <summary>
        /// Set as soon as a listing is requested, before the server answers.
        /// </summary>
        public string CurrentFolder
        {
            get;
            private set;
        }

        /// <summary>
        /// The same collection instance for the service's whole life; it is cleared and refilled,
        /// so bindings to it stay live.
        /// </summary>
        public ObservableCollection<SkydriveData> CurrentData
        {
            get;
            private set;
        }

        public event EventHandler LoggedIn;

        /// <summary>
        /// Raised right after the root listing is requested, so the listing may still be in
        /// progress.
        /// </summary>
        public void OnLoggedIn()
        {
            if (this.LoggedIn != null)
            {
                this.LoggedIn(this, EventArgs.Empty);
            }
        }

        public SkydriveDataService()
        {
            this.CurrentData = new ObservableCollection<SkydriveData>();
            this._dataCache = new Dictionary<string, ObservableCollection<SkydriveData>>();
            this._signInButton = new SignInButton()
            {
                Scopes = "wl.photos wl.skydrive wl.signin wl.skydrive_update",
                ClientId = "YOUR_LIVE_CLIENT_ID"
            };
            // Session changes drive connection: OnSessionChanged builds the client that every
            // other call here uses.
            this._signInButton.SessionChanged += new EventHandler<LiveConnectSessionChangedEventArgs>(this.OnSessionChanged);
            this.LastFolder = RootFolder;
            this.CanDownload = true;
        }

        public void CancelDownload()
        {
        }

        /// <summary>
        /// Handles a ROM download started by DownloadFile; the user state is the same tuple,
        /// holding the file and the result callback.
        /// </summary>
        private void DownloadCompleted(object sender, LiveDownloadCompletedEventArgs e)
        {
            this._client.DownloadCompleted -= new EventHandler<LiveDownloadCompletedEventArgs>(this.DownloadCompleted);
            DB.Tuple<SkydriveData, Action<bool, string, List<DB.ROMState>>> tuple = e.UserState as DB.Tuple<SkydriveData, Action<bool, string, List<DB.ROMState>>>;
            Action<bool, string, List<DB.ROMState>> callback = tuple.Item2;
            SkydriveData file = tuple.Item1;
            if (e.Error != null || e.Cancelled)
            {
                callback(false, "Unable to download file, check your data connection.", null);
                this.CanDownload = true;
                return;
            }
            // The file keeps its SkyDrive name inside archivetemp, and any earlier copy is deleted
            // first.
            string filePath = Path.Combine("archivetemp", file.Name);
            bool isEmpty = false;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectoryIfNotExists("archivetemp");
                if (store.FileExists(filePath))
                {
                    store.DeleteFile(filePath);
                }
                // Copies in chunks until Read returns 0; for example, 20000 bytes are read as
                // 8096, 8096 and 3808.
                using (MemoryStream result = (MemoryStream)e.Result)
                {
                    isEmpty = result.Length == 0;
                    if (!isEmpty)
                    {
                        using (IsolatedStorageFileStream fileStream = store.OpenFile(filePath, FileMode.Create))
                        {
                            byte[] buffer = new byte[8096];
                            while (true)
                            {
                                int bytesRead = result.Read(buffer, 0, buffer.Length);
                                if (bytesRead <= 0)
                                {
                                    break;
                                }
                                fileStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
            }
            // CanDownload is set again only when the zip handler reports back, so it stays false
            // while entries are added.
            if (!isEmpty)
            {
                NESZipFileHandler handler = new NESZipFileHandler();
                Action<bool, string, List<DB.ROMState>> action = (bool success, string errorMsg, List<DB.ROMState> filesAdded) => {
                    callback(success, errorMsg, filesAdded);
                    this.CanDownload = true;
                };
                handler.AddDataBaseEntriesFromWebZipRewritten(filePath, action);
                return;
            }
            // An empty result is a failed download, and downloads are allowed again.
            callback(false, "Unable to download file, check your data connection.", null);
            this.CanDownload = true;
        }

        /// <summary>
        /// Statuses other than Connected and NotConnected are ignored.
        /// </summary>
        private void OnSessionChanged(object sender, LiveConnectSessionChangedEventArgs e)
        {
            if (e.Status == LiveConnectSessionStatus.Connected)
            {
                this.IsConnected = true;
                this._session = e.Session;
                this._client = new LiveConnectClient(this._session);
                // Lists the root with no callback; the result shows up only through CurrentData.
                this.ListFolder(RootFolder, false, null);
                this.OnLoggedIn();
                return;
            }
            if (e.Status == LiveConnectSessionStatus.NotConnected)
            {
                RadMessageBox.Show("Unable to login =/", MessageBoxButtons.OK);
                this.IsConnected = false;
            }
        }

        /// <summary>
        /// A cached path is served at once and the callback runs before this returns; otherwise the
        /// server is asked, and refresh travels as user state so GetAsyncCompleted knows which case
        /// it is. This needs a connected session, since it uses the client built at sign-in.
        /// </summary>
        public void ListFolder(string path = "/me/skydrive/files", bool refresh = false, Action<bool, string> callback = null)
        {
            this._listFolderCallback = callback;
            this.CanDownload = false;
            this.CurrentFolder = path;
            if (!this._dataCache.ContainsKey(path))
            {
                this._client.GetCompleted += new EventHandler<LiveOperationCompletedEventArgs>(this.GetAsyncCompleted);
                this._client.GetAsync(path, refresh);
                return;
            }
            this.CurrentData.Clear();
            foreach (SkydriveData entry in this._dataCache[path])
            {
                this.CurrentData.Add(entry);
            }
            // A refresh re-lists the folder already shown, so LastFolder is left as it is.
            if (!refresh)
            {
                this.LastFolder = this.CurrentFolder;
            }
            this.CanDownload = true;
            if (callback != null)
            {
                callback(true, string.Empty);
            }
        }

        /// <summary>
        /// Dropping the cache entry makes ListFolder go to the server instead of serving the stored
        /// list.
        /// </summary>
        public void RefreshCurrentFolder(Action<bool, string> callback = null)
        {
            if (this._dataCache.ContainsKey(this.CurrentFolder))
            {
                this._dataCache.Remove(this.CurrentFolder);
            }
            this.ListFolder(this.CurrentFolder, true, callback);
        }

        private void GetAsyncCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            this._client.GetCompleted -= new EventHandler<LiveOperationCompletedEventArgs>(this.GetAsyncCompleted);
            bool isRefresh = (bool)e.UserState;
            // On failure a navigation goes back to LastFolder, and CurrentData keeps its previous
            // contents.
            if (e.Error != null || e.Cancelled)
            {
                if (!isRefresh)
                {
                    this.CurrentFolder = this.LastFolder;
                }
                this.CanDownload = true;
                if (this._listFolderCallback != null)
                {
                    this._listFolderCallback(false, e.Error.Message);
                    this._listFolderCallback = null;
                }
                return;
            }
            ObservableCollection<SkydriveData> folderData = new ObservableCollection<SkydriveData>();
            // The parent id must be read before CurrentData is cleared: a new folder takes
            // LastFolder, still the folder shown before, and a refresh takes the id of the "[..]"
            // entry at index 0.
            string parentId = "";
            if (this.CurrentFolder != RootFolder)
            {
                if (!isRefresh)
                {
                    parentId = this.LastFolder;
                }
                else
                {
                    parentId = this.CurrentData[0].Id;
                }
            }
            this.CurrentData.Clear();
            foreach (IDictionary<string, object> item in (List<object>)e.Result["data"])
            {
                SkydriveData entry = new SkydriveData()
                {
                    Name = (string)item["name"],
                    Id = (string)item["id"]
                };
                // Photo and video become file, album becomes folder, and any other kind becomes
                // file; then the name can override this, so "Game.NES" becomes nes and
                // "game.zip.txt" becomes savestate because .zip.txt is checked before .zip.
                string type = ((string)item["type"]).ToLowerInvariant();
                if (type == "photo" || type == "video")
                {
                    type = "file";
                }
                if (type == "album")
                {
                    type = "folder";
                }
                if (type != "file" && type != "folder")
                {
                    type = "file";
                }
                string lowerName = entry.Name.ToLowerInvariant();
                if (lowerName.EndsWith(".nes"))
                {
                    type = "nes";
                }
                else if (lowerName.EndsWith(".zip.txt"))
                {
                    type = "savestate";
                }
                else if (lowerName.EndsWith(".zip") || lowerName.EndsWith(".rar") || lowerName.EndsWith(".7z"))
                {
                    type = "archive";
                }
                entry.Type = type;
                if (entry.IsFolder)
                {
                    // Adding "/files" turns a folder id into a path that ListFolder can list as
                    // is, which is how opening a folder works.
                    entry.Id = entry.Id + "/files";
                }
                folderData.Add(entry);
            }
            if (this.CurrentFolder != RootFolder)
            {
                // Because this entry always comes first, a later refresh can read the parent id
                // from CurrentData[0].
                folderData.Insert(0, new SkydriveData()
                {
                    Name = "[..]",
                    Id = parentId,
                    Type = "folder"
                });
            }
            foreach (SkydriveData entry in folderData)
            {
                this.CurrentData.Add(entry);
            }
            // Stores the new list object, not CurrentData, so later clears of CurrentData leave
            // the cache intact.
            if (!this._dataCache.ContainsKey(this.CurrentFolder))
            {
                this._dataCache.Add(this.CurrentFolder, folderData);
            }
            if (!isRefresh)
            {
                this.LastFolder = this.CurrentFolder;
            }
            if (this._listFolderCallback != null)
            {
                this._listFolderCallback(true, string.Empty);
                this._listFolderCallback = null;
            }
            this.CanDownload = true;
        }

        /// <summary>
        /// Unlike a folder listing, this gives each entry only a name and an id, with no type and
        /// no "/files" suffix.
        /// </summary>
        private void GetFoldersCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            this._client.GetCompleted -= new EventHandler<LiveOperationCompletedEventArgs>(this.GetFoldersCompleted);
            // On failure the callback gets null instead of a list, so callers hear of it.
            Action<List<SkydriveData>> callback = (Action<List<SkydriveData>>)e.UserState;
            if (e.Error != null || e.Cancelled)
            {
                this.CanDownload = true;
                callback(null);
                return;
            }
            List<SkydriveData> folders = new List<SkydriveData>();
            foreach (IDictionary<string, object> item in (List<object>)e.Result["data"])
            {
                SkydriveData folder = new SkydriveData()
                {
                    Name = (string)item["name"],
                    Id = (string)item["id"]
                };
                folders.Add(folder);
            }
            callback(folders);
            this.CanDownload = true;
        }

        /// <summary>
        /// The callback gets the new folder's id, or an empty string if the post failed or was
        /// cancelled.
        /// </summary>
        public void CreateFolder(Action<string> callback)
        {
            Dictionary<string, object> folderProperties = new Dictionary<string, object>()
            {
                { "name", "vNESLight" }
            };
            this._client.PostCompleted += new EventHandler<LiveOperationCompletedEventArgs>(this.PostCompleted);
            this._client.PostAsync("me/skydrive", folderProperties, callback);
        }

        private void PostCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            Action<string> callback = (Action<string>)e.UserState;
            this._client.PostCompleted -= new EventHandler<LiveOperationCompletedEventArgs>(this.PostCompleted);
            if (e.Cancelled || e.Error != null)
            {
                RadMessageBox.Show("Failed to create folder :(", MessageBoxButtons.OK);
                callback(string.Empty);
                return;
            }
            callback((string)e.Result["id"]);
        }

        /// <summary>
        /// Uploads into the SkyDrive root; the callback is passed as user state and reports success
        /// or an error text.
        /// </summary>
        public void UploadFile(string fileName, IsolatedStorageFileStream stream, Action<bool, string> callback)
        {
            this._client.UploadAsync("/me/skydrive/", fileName, true, stream, callback);
            this._client.UploadCompleted += new EventHandler<LiveOperationCompletedEventArgs>(this.UploadCompleted);
        }

        private void UploadCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            this._client.UploadCompleted -= new EventHandler<LiveOperationCompletedEventArgs>(this.UploadCompleted);
            Action<bool, string> action = e.UserState as Action<bool, string>;
            if (e.Cancelled || e.Error != null)
            {
                action(false, "Unable to upload the file to SkyDrive.");
                return;
            }
            action(true, string.Empty);
        }

        public void GetFolders(string path, Action<List<SkydriveData>> callback)
        {
            this._client.GetCompleted += new EventHandler<LiveOperationCompletedEventArgs>(this.GetFoldersCompleted);
            this._client.GetAsync(path, callback);
        }

        /// <summary>
        /// Lists the files of the vNESLight folder and downloads the first whose name ends in
        /// ".txt", in any case; this needs vNESLightFolderId to be set already.
        /// </summary>
        private void BeginDownloadSimple(Action<bool> callback)
        {
            this.GetFolders(this.vNESLightFolderId + "/files", (List<SkydriveData> files) => {
                if (files == null)
                {
                    callback(false);
                    return;
                }
                SkydriveData saveState = files.Where(n => n.Name.ToLowerInvariant().EndsWith(".txt")).FirstOrDefault();
                if (saveState == null)
                {
                    RadMessageBox.Show("error",MessageBoxButtons.OK, "Unable to find save state in folder");
                    callback(false);
                    return;
                }
                this._client.DownloadCompleted += new EventHandler<LiveDownloadCompletedEventArgs>(this.OnDownloadSimpleFileCompleted);
                // The tuple travels as user state so OnDownloadSimpleFileCompleted can find the
                // file name and the callback.
                this._client.DownloadAsync(saveState.Id + "/content", new DB.Tuple<SkydriveData, Action<bool>>(saveState, callback));
            });
        }

        /// <summary>
        /// With a cached id the answer is true at once; otherwise the root is searched for a folder
        /// named exactly "vNESLight" (case-sensitive), and the folder is created when none is
        /// found.
        /// </summary>
        public void vNESLightFolderExists(Action<bool> success)
        {
            Action<List<SkydriveData>> action = null;
            if (string.IsNullOrEmpty(this.vNESLightFolderId))
            {
                if (action == null)
                {
                    action = (List<SkydriveData> folders) => {
                        if (folders == null)
                        {
                            success(false);
                            return;
                        }
                        SkydriveData folder = folders.Where(n => n.Name == "vNESLight").FirstOrDefault();
                        if (folder == null)
                        {
                            Action<string> onFolderCreated = (string id) => {
                                if (string.IsNullOrEmpty(id))
                                {
                                    RadMessageBox.Show("error",MessageBoxButtons.OK, "Unable to find/create folder :(");
                                    success(false);
                                    return;
                                }
                                this.vNESLightFolderId = id;
                                success(true);
                            };
                            this.CreateFolder(onFolderCreated);
                            return;
                        }
                        this.vNESLightFolderId = folder.Id;
                        success(true);
                    };
                }
                this.GetFolders(RootFolder, action);
                return;
            }
            success(true);
        }

        /// <summary>
        /// Uses the same completion handler as DownloadSimpleFile, so the file lands in archivetemp
        /// under its SkyDrive name.
        /// </summary>
        public void DownloadSavestate(SkydriveData data, Action<bool> callback)
        {
            this._client.DownloadCompleted += new EventHandler<LiveDownloadCompletedEventArgs>(this.OnDownloadSimpleFileCompleted);
            this._client.DownloadAsync(data.Id + "/content", new DB.Tuple<SkydriveData, Action<bool>>(data, callback));
        }

        public void DownloadSimpleFile(Action<bool> callback)
        {
            // If the folder cannot be found or created, or no save state is present, the callback
            // gets false and downloads are allowed again.
            this.CanDownload = false;
            // The steps run in order: find or create the folder, pick the save state, download it,
            // and each step reports to the next through a callback.
            this.vNESLightFolderExists((bool success) => {
                if (success)
                {
                    this.BeginDownloadSimple(callback);
                }
                else
                {
                    this.CanDownload = true;
                    callback(false);
                }
            });
        }

        /// <summary>
        /// Writes the download to archivetemp, replacing any file of the same name through
        /// FileMode.Create; the callback gets true only for a download that is not empty.
        /// </summary>
        private void OnDownloadSimpleFileCompleted(object sender, LiveDownloadCompletedEventArgs e)
        {
            this._client.DownloadCompleted -= new EventHandler<LiveDownloadCompletedEventArgs>(this.OnDownloadSimpleFileCompleted);
            DB.Tuple<SkydriveData, Action<bool>> tuple = e.UserState as DB.Tuple<SkydriveData, Action<bool>>;
            SkydriveData file = tuple.Item1;
            Action<bool> callback = tuple.Item2;
            if (e.Error != null || e.Cancelled)
            {
                this.CanDownload = true;
                callback(false);
                return;
            }
            string filePath = Path.Combine("archivetemp", file.Name);
            bool isEmpty = false;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists("archivetemp"))
                {
                    store.CreateDirectory("archivetemp");
                }
                using (MemoryStream result = (MemoryStream)e.Result)
                {
                    isEmpty = result.Length == 0;
                    if (!isEmpty)
                    {
                        using (IsolatedStorageFileStream fileStream = store.OpenFile(filePath, FileMode.Create))
                        {
                            byte[] buffer = new byte[8096];
                            while (true)
                            {
                                int bytesRead = result.Read(buffer, 0, buffer.Length);
                                if (bytesRead <= 0)
                                {
                                    break;
                                }
                                fileStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
            }
            this.CanDownload = true;
            callback(!isEmpty);
        }

        /// <summary>
        /// Item1 supplies the id to download, and the whole tuple is the user state that
        /// DownloadCompleted unpacks.
        /// </summary>
        public void DownloadFile(DB.Tuple<SkydriveData, Action<bool, string, List<DB.ROMState>>> item)
        {
            this.CanDownload = false;
            this._client.DownloadCompleted += new EventHandler<LiveDownloadCompletedEventArgs>(this.DownloadCompleted);
            this._client.DownloadAsync(item.Item1.Id + "/content", item);
        }
    }
}
