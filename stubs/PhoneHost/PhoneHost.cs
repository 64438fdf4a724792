// The phone host as a class (Program.Main and the tests drive it): every start of the app gets a
// fresh load context, so the app and the stand-ins begin with fresh static state as a new process
// on the phone would, while the isolated store (the app's files) stays.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.Loader;

namespace PhoneHosting
{
    public sealed class PhoneHost : IDisposable
    {
        public const string DefaultUri = "/MainPage.xaml";

        /// <summary>The application class the host creates.</summary>
        private const string AppTypeName = "vneslightmangopublic1.App, vneslightmangopublic1";
        /// <summary>The UI thread counts as idle once nothing ran for this long after a command.</summary>
        private const int QuietMilliseconds = 300;
        /// <summary>The longest a command waits for the UI thread to become idle.</summary>
        private const int CapMilliseconds = 5000;

        private object _session;
        private Type _sessionType;

        public PhoneHost()
        {
            Trial = true;
        }

        /// <summary>
        /// What the licence check answers in the next starts (LicenseInformation.TrialForTests):
        /// true, unpaid, unless a test sets it.
        /// </summary>
        public bool Trial { get; set; }

        /// <summary>True while the app runs (started and not closed).</summary>
        public bool IsRunning
        {
            get { return _session != null && !(bool)_sessionType.GetProperty("IsClosed").GetValue(_session); }
        }

        /// <summary>
        /// Starts the app as the phone does (a fresh start: Launching, then the page at
        /// <paramref name="uri"/>) and answers what it printed and the screen. A running app is
        /// closed first.
        /// </summary>
        public string Start(string uri = DefaultUri)
        {
            string output = string.Empty;
            if (IsRunning) output = Run("close");
            return output + Open("Start", uri);
        }

        /// <summary>Stops the session and opens the app in a new one (a fresh load context) with Start or Resume.</summary>
        private string Open(string method, string arg)
        {
            Stop();
            string folder = Path.GetDirectoryName(typeof(PhoneHost).Assembly.Location);
            var context = new SessionLoadContext(folder);
            Assembly hostAssembly = context.LoadFromAssemblyPath(typeof(PhoneHost).Assembly.Location);
            _sessionType = hostAssembly.GetType(typeof(PhoneSession).FullName, true);
            _session = Activator.CreateInstance(_sessionType, AppTypeName, Trial, QuietMilliseconds, CapMilliseconds);
            return Call(method, arg);
        }

        /// <summary>
        /// Runs one command line (see the README) and waits until the UI thread is idle; answers
        /// what the app printed and what the command shows. "launch &lt;uri&gt;" starts the app afresh,
        /// "activate tombstoned" brings it back in a new load context.
        /// </summary>
        public string Run(string command)
        {
            string line = (command ?? string.Empty).Trim();
            if (line == "launch" || line.StartsWith("launch "))
            {
                string uri = line.Length > 6 ? line.Substring(7).Trim() : DefaultUri;
                return Start(uri.Length == 0 ? DefaultUri : uri);
            }
            if (_session == null) return "[app not running]" + Environment.NewLine;
            // Like the phone: a tombstoned app comes back as a new process, at the pages it showed.
            if (IsRunning && line.Equals("activate tombstoned", StringComparison.OrdinalIgnoreCase)) return Open("Resume", Call("Journal"));
            return Call("Execute", line);
        }

        /// <summary>Ends the session at once (no lifetime events; like pulling the battery).</summary>
        public void Stop()
        {
            if (_session != null) Call("Stop");
            _session = null;
            _sessionType = null;
        }

        public void Dispose() { Stop(); }

        /// <summary>Empties the app's isolated store (a fresh install): every file and folder goes.</summary>
        public static void ResetStore()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                DeleteFolder(store, string.Empty);
            }
        }

        private static void DeleteFolder(IsolatedStorageFile store, string folder)
        {
            string prefix = folder.Length == 0 ? string.Empty : folder + "/";
            foreach (string file in store.GetFileNames(prefix + "*")) store.DeleteFile(prefix + file);
            foreach (string sub in store.GetDirectoryNames(prefix + "*"))
            {
                DeleteFolder(store, prefix + sub);
                store.DeleteDirectory(prefix + sub);
            }
        }

        private string Call(string method, params object[] args)
        {
            try
            {
                return (string)_sessionType.GetMethod(method).Invoke(_session, args);
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Loads the app, the stand-ins and the host afresh from the host's folder.</summary>
        private sealed class SessionLoadContext : AssemblyLoadContext
        {
            private readonly string _folder;
            private readonly string _frameworkFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);

            public SessionLoadContext(string folder) : base("phone-session") { _folder = folder; }

            protected override Assembly Load(AssemblyName name)
            {
                if (File.Exists(Path.Combine(_frameworkFolder, name.Name + ".dll"))) return null;
                string path = Path.Combine(_folder, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
