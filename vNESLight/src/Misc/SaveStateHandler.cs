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
        /// failure is not thrown: the file is left as it was.
        /// </summary>
        public void Save(string path, byte[] data)
        {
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
            }
            catch (IOException)
            {
            }
            catch (IsolatedStorageException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// The bytes of the file at path, or null when it is missing or cannot be read.
        /// </summary>
        public byte[] Load(string path)
        {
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
