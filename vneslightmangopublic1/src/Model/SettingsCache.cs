/*
 * Keeps one value of type T under the key Name in the application's isolated storage settings. The
 * constructor loads the stored value, or keeps the given default when the key is absent. Save
 * writes Data back and persists the settings.
 */
using System.IO.IsolatedStorage;

namespace vneslightmangopublic1.Model
{
    public class SettingsCache<T> where T : class
    {
        public string Name { get; private set; }
        public T Data { get; private set; }

        public SettingsCache(T data, string name)
        {
            Name = name;
            Load(data);
        }
        public void Save()
        {
            // With no Name there is no key, so nothing is stored.
            if (string.IsNullOrEmpty(Name))
                return;

            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            // An existing key is replaced through the indexer, and a missing key is added.
            if (settings.Contains(Name))
            {
                settings[Name] = Data;
            }
            else
            {
                settings.Add(Name, Data);
            }

            settings.Save();
        }

        public bool Exists()
        {
            return IsolatedStorageSettings.ApplicationSettings.Contains(Name);
        }

        public void Load(T data)
        {
            if (Exists())
            {
                // The stored object is cast to T, so it must have been saved as that type.
                Data = (T)IsolatedStorageSettings.ApplicationSettings[Name];
            }
            else
            {
                Data = data;
            }
        }
    }
}
