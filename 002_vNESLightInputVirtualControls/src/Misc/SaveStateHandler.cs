using System.IO;
using System.IO.IsolatedStorage;

namespace vNESLight.Misc
{
    /// <summary>
    /// Writes and reads save state files in the app's isolated storage.
    /// </summary>
    public class SaveStateHandler
    {
        /// <summary>
        /// Writes the bytes to the file at path (e.g. "sav/game.nes[0].sav"), replacing it and
        /// creating its folder when missing. The game page calls it on a worker thread, so a
        /// failure is reported by returning false rather than thrown.
        /// </summary>
        public bool Save(string path, byte[] data)
        {
            if (string.IsNullOrEmpty(path) || data == null) return false;
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string folder = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(folder) && !store.DirectoryExists(folder))
                        store.CreateDirectory(folder);

                    using (IsolatedStorageFileStream file = store.OpenFile(path, FileMode.Create, FileAccess.Write))
                    {
                        file.Write(data, 0, data.Length);
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (IsolatedStorageException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The bytes of the file at path, or null when it is missing or cannot be read.
        /// </summary>
        public byte[] Load(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(path)) return null;

                    using (IsolatedStorageFileStream file = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                    using (MemoryStream copy = new MemoryStream())
                    {
                        file.CopyTo(copy);
                        return copy.ToArray();
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (IsolatedStorageException)
            {
                return null;
            }
            catch (System.UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
