/*
 * Test helpers over the application's user isolated store. Open returns a new store handle that
 * each caller disposes, Put and Read write and read whole files, Clear empties a folder
 * recursively, and Fixture reads files placed in a Fixtures folder beside the test assembly.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace Tests.Libraries
{
    /// <summary>Puts fixture files into the isolated store and reads it back.</summary>
    internal static class Store
    {
        public static IsolatedStorageFile Open()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        /// <summary>
        /// Files are deleted first, then each subfolder after recursing into it, because a
        /// directory must be empty before DeleteDirectory. The folder itself is kept, and a missing
        /// folder is a no-op.
        /// </summary>
        public static void Clear(string folder)
        {
            using (var store = Open())
            {
                if (!store.DirectoryExists(folder)) return;
                foreach (var file in store.GetFileNames(folder + "/*"))
                    store.DeleteFile(folder + "/" + file);
                foreach (var sub in store.GetDirectoryNames(folder + "/*"))
                {
                    Clear(folder + "/" + sub);
                    store.DeleteDirectory(folder + "/" + sub);
                }
            }
        }

        /// <summary>
        /// CreateFile replaces any existing file at the path. The parent folder must already exist.
        /// </summary>
        public static void Put(string path, byte[] bytes)
        {
            using (var store = Open())
            using (var stream = store.CreateFile(path))
                stream.Write(bytes, 0, bytes.Length);
        }

        public static byte[] Fixture(string name)
        {
            return File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "Fixtures", name));
        }

        public static byte[] Read(string path)
        {
            using (var store = Open())
            using (var stream = store.OpenFile(path, FileMode.Open))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
