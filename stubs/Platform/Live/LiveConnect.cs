// Stand-in for the Live SDK's cloud drive client (Microsoft.Live: LiveConnectSession,
// LiveConnectClient and their event arguments). The drive is a local folder named by the setting
// VNES_CLOUD_DIR (environment variable; default <temp>/vnes-cloud). Paths as the app sends them:
// "/me/skydrive/files" (or "me/skydrive", "/me/skydrive/") is the root; an item id is
// "folder.root" or "folder.root%2F<escaped relative path>" / "file.root%2F<...>"; "<id>/files"
// lists a folder, "<id>/content" is a file's bytes. Listings are
// { "data": [ { "id", "name", "type": "folder"|"file", "parent_id", "size" } ] } as dictionaries.
// The work is done when called; the completion is raised on the thread (dispatcher) that made the
// client, after the call returns.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace Microsoft.Live
{
    /// <summary>
    /// Each async call maps its request path to a file or folder under DriveFolder, does the disk
    /// work at once, and turns any failure into a LiveConnectException with a null Result. It then
    /// queues the matching completed event on the dispatcher of the thread that built the client,
    /// so a caller on that thread sees the handler run only after the call returns. Paths that
    /// would leave the drive folder, or names holding separators, count as not found or invalid.
    /// </summary>
    public enum LiveConnectSessionStatus
    {
        Unknown = 0,
        Connected = 1,
        NotConnected = 2
    }

    /// <summary>A signed-in session; this stand-in needs no token.</summary>
    public partial class LiveConnectSession
    {
        internal LiveConnectSession() { }
    }

    public partial class LiveConnectSessionChangedEventArgs : EventArgs
    {
        public LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus status, LiveConnectSession session)
        {
            Status = status;
            Session = session;
        }

        public LiveConnectSessionStatus Status { get; private set; }
        public LiveConnectSession Session { get; private set; }
    }

    public partial class LiveConnectException : Exception
    {
        public LiveConnectException(string message) : base(message)
        {
        }
    }

    public partial class LiveOperationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public LiveOperationCompletedEventArgs(IDictionary<string, object> result, Exception error, object userState)
            : base(error, false, userState)
        {
            Result = result;
        }

        /// <summary>The answer as dictionaries and lists (null on error).</summary>
        public IDictionary<string, object> Result { get; private set; }
    }

    public partial class LiveDownloadCompletedEventArgs : AsyncCompletedEventArgs
    {
        public LiveDownloadCompletedEventArgs(Stream result, Exception error, object userState)
            : base(error, false, userState)
        {
            Result = result;
        }

        /// <summary>The file's bytes in a MemoryStream at position 0 (null on error).</summary>
        public Stream Result { get; private set; }
    }

    public partial class LiveConnectClient
    {
        private const string RootId = "folder.root";
        private readonly Dispatcher _dispatcher;

        public LiveConnectClient(LiveConnectSession session)
        {
            if (session == null) throw new ArgumentNullException("session");
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        public event EventHandler<LiveOperationCompletedEventArgs> GetCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> PostCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> UploadCompleted;
        public event EventHandler<LiveDownloadCompletedEventArgs> DownloadCompleted;

        /// <summary>The drive's folder: VNES_CLOUD_DIR, or vnes-cloud in the temp folder.</summary>
        public static string DriveFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("VNES_CLOUD_DIR");
                if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Path.GetTempPath(), "vnes-cloud");
                return Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
            }
        }

        /// <summary>"&lt;folder id&gt;/files" lists a folder; an id alone gives that item.</summary>
        public void GetAsync(string path, object userState)
        {
            IDictionary<string, object> result = null;
            Exception error = null;
            try
            {
                string operation;
                string full = Resolve(path, out operation);
                if (operation == "files")
                {
                    if (!Directory.Exists(full)) throw NotFound(path);
                    var data = new List<object>();
                    foreach (string dir in Directory.GetDirectories(full).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
                        data.Add(Item(dir, true));
                    foreach (string file in Directory.GetFiles(full).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                        data.Add(Item(file, false));
                    result = new Dictionary<string, object> { { "data", data } };
                }
                else if (operation == null)
                {
                    if (Directory.Exists(full)) result = Item(full, true);
                    else if (File.Exists(full)) result = Item(full, false);
                    else throw NotFound(path);
                }
                else throw new LiveConnectException("GET of '" + path + "' is not supported.");
            }
            catch (Exception e) { error = AsLiveError(e); result = null; }
            var args = new LiveOperationCompletedEventArgs(result, error, userState);
            Post(() => { var handler = GetCompleted; if (handler != null) handler(this, args); });
        }

        /// <summary>Creates a folder (body "name") in the folder the path names.</summary>
        public void PostAsync(string path, IDictionary<string, object> body, object userState)
        {
            IDictionary<string, object> result = null;
            Exception error = null;
            try
            {
                string operation;
                string parent = Resolve(path, out operation);
                if (operation == "content") throw new LiveConnectException("POST to '" + path + "' is not supported.");
                if (!Directory.Exists(parent)) throw NotFound(path);
                object name;
                if (body == null || !body.TryGetValue("name", out name) || string.IsNullOrEmpty(name as string))
                    throw new LiveConnectException("The folder needs a name.");
                string folder = ChildPath(parent, (string)name);
                if (Directory.Exists(folder) || File.Exists(folder))
                    throw new LiveConnectException("'" + name + "' already exists.");
                Directory.CreateDirectory(folder);
                result = Item(folder, true);
            }
            catch (Exception e) { error = AsLiveError(e); result = null; }
            var args = new LiveOperationCompletedEventArgs(result, error, userState);
            Post(() => { var handler = PostCompleted; if (handler != null) handler(this, args); });
        }

        /// <summary>Writes the rest of the stream as a file in the folder the path names.</summary>
        public void UploadAsync(string path, string fileName, bool overwrite, Stream inputStream, object userState)
        {
            if (inputStream == null) throw new ArgumentNullException("inputStream");
            IDictionary<string, object> result = null;
            Exception error = null;
            try
            {
                string operation;
                string folder = Resolve(path, out operation);
                if (operation == "content") throw new LiveConnectException("Upload to '" + path + "' is not supported.");
                if (!Directory.Exists(folder)) throw NotFound(path);
                if (string.IsNullOrEmpty(fileName)) throw new LiveConnectException("The file needs a name.");
                string file = ChildPath(folder, fileName);
                if (Directory.Exists(file) || (File.Exists(file) && !overwrite))
                    throw new LiveConnectException("'" + fileName + "' already exists.");
                using (var output = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    inputStream.CopyTo(output);
                }
                var item = Item(file, false);
                result = new Dictionary<string, object> { { "id", item["id"] }, { "name", item["name"] }, { "source", item["id"] + "/content" } };
            }
            catch (Exception e) { error = AsLiveError(e); result = null; }
            var args = new LiveOperationCompletedEventArgs(result, error, userState);
            Post(() => { var handler = UploadCompleted; if (handler != null) handler(this, args); });
        }

        /// <summary>"&lt;file id&gt;/content": the file's bytes.</summary>
        public void DownloadAsync(string path, object userState)
        {
            Stream result = null;
            Exception error = null;
            try
            {
                string operation;
                string file = Resolve(path, out operation);
                if (operation != "content") throw new LiveConnectException("Download of '" + path + "' needs '/content'.");
                if (!File.Exists(file)) throw NotFound(path);
                result = new MemoryStream(File.ReadAllBytes(file));
            }
            catch (Exception e) { error = AsLiveError(e); result = null; }
            var args = new LiveDownloadCompletedEventArgs(result, error, userState);
            Post(() => { var handler = DownloadCompleted; if (handler != null) handler(this, args); });
        }

        private void Post(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        private static Exception AsLiveError(Exception e)
        {
            return e is LiveConnectException ? e : new LiveConnectException(e.Message);
        }

        private static LiveConnectException NotFound(string path)
        {
            return new LiveConnectException("'" + path + "' was not found.");
        }

        /// <summary>
        /// The local path a request path names; operation is "files", "content" or null (the item).
        /// </summary>
        private static string Resolve(string path, out string operation)
        {
            if (path == null) throw new ArgumentNullException("path");
            string p = path.Trim().Trim('/');
            operation = null;
            if (p.EndsWith("/files", StringComparison.Ordinal)) { operation = "files"; p = p.Substring(0, p.Length - "/files".Length); }
            else if (p.EndsWith("/content", StringComparison.Ordinal)) { operation = "content"; p = p.Substring(0, p.Length - "/content".Length); }

            string root = DriveFolder;
            Directory.CreateDirectory(root);
            if (p == "me/skydrive" || p == RootId) return root;

            string rest;
            if (p.StartsWith("folder.", StringComparison.Ordinal)) rest = p.Substring("folder.".Length);
            else if (p.StartsWith("file.", StringComparison.Ordinal)) rest = p.Substring("file.".Length);
            else throw NotFound(path);
            string relative = Uri.UnescapeDataString(rest);
            if (!relative.StartsWith("root/", StringComparison.Ordinal)) throw NotFound(path);
            relative = relative.Substring("root/".Length);
            string full = Path.GetFullPath(Path.Combine(root, relative));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal)) throw NotFound(path);
            return full;
        }

        /// <summary>A child of a drive folder; names with path separators are refused.</summary>
        private static string ChildPath(string folder, string name)
        {
            if (name.IndexOfAny(new[] { '/', '\\' }) >= 0 || name == "." || name == "..")
                throw new LiveConnectException("'" + name + "' is not a valid name.");
            return Path.Combine(folder, name);
        }

        private static string IdOf(string full, bool folder)
        {
            string root = DriveFolder;
            // The root id here is always the fixed "folder.root", whereas the live service gives
            // the root folder an id with an account-specific part after "folder.".
            if (full == root) return RootId;
            string relative = Path.GetRelativePath(root, full).Replace(Path.DirectorySeparatorChar, '/');
            return (folder ? "folder." : "file.") + Uri.EscapeDataString("root/" + relative);
        }

        private static Dictionary<string, object> Item(string full, bool folder)
        {
            string parent = Path.GetDirectoryName(full);
            var item = new Dictionary<string, object>
            {
                { "id", IdOf(full, folder) },
                { "name", full == DriveFolder ? "root" : Path.GetFileName(full) },
                { "type", folder ? "folder" : "file" },
                { "parent_id", full == DriveFolder ? null : IdOf(parent, true) },
                { "size", folder ? 0L : new FileInfo(full).Length }
            };
            return item;
        }
    }
}
