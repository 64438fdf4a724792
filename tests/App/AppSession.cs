/*
 * Wraps a PhoneHost for the app tests. Each session starts on a reset store with the device and
 * keyboard variables cleared, then passes text commands to the host and returns the host's output.
 * The static helpers open the isolated store directly for every call, so tests can inspect files
 * without a session. AppCollection gives the xUnit collection that the app test classes join, so
 * their tests run one at a time.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using PhoneHosting;
using Xunit;

namespace Tests.App
{
    [CollectionDefinition("app")]
    public class AppCollection { }

    /// <summary>
    /// Starts the app through the phone host on a fresh isolated store (a fresh install) and
    /// runs the host's commands, failing on any error the host reports.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public readonly PhoneHost Host = new PhoneHost();

        public AppSession(bool trial = true)
        {
            // These are cleared so that a variable a test set for one session, such as
            // VNES_KEYBOARD, doesn't carry into the next. Tests set them after constructing the
            // session.
            Environment.SetEnvironmentVariable("VNES_DEVICE_MANUFACTURER", null);
            Environment.SetEnvironmentVariable("VNES_DEVICE_NAME", null);
            Environment.SetEnvironmentVariable("VNES_KEYBOARD", null);
            PhoneHost.ResetStore();
            // The default is a trial app; ABoughtAppHasThePaidLayoutsAndNoAds passes false to get
            // a bought one.
            Host.Trial = trial;
        }

        public string Start(string uri = PhoneHost.DefaultUri) { return Host.Start(uri); }

        public string Run(string command) { return Host.Run(command); }

        public string Screen() { return Host.Run("screen"); }

        public static bool FileExists(string path)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.FileExists(path);
        }

        public static string[] Files(string pattern)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.GetFileNames(pattern);
        }

        public static byte[] Read(string path)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(path, FileMode.Open, FileAccess.Read))
            using (var copy = new MemoryStream())
            {
                // Copies the whole file into memory, so the store and the file are closed before
                // the bytes are returned.
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        public void Dispose() { Host.Dispose(); }
    }
}
