// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings: the application's
// key/value settings, read from a file in the application's isolated store on first use and
// written back by Save. Each value is kept as JSON with its type's name, so a stored object (such
// as the app's settings row) comes back as the same type. IsolatedStorageFile itself is .NET's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace System.IO.IsolatedStorage
{
    public sealed partial class IsolatedStorageSettings
    {
        /// <summary>The settings file in the root of the application's store.</summary>
        public const string FileName = "__ApplicationSettings";

        private static readonly object Lock = new object();
        private static IsolatedStorageSettings _applicationSettings;

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            Load();
        }

        /// <summary>The application's settings, read from its store on first use.</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (Lock)
                {
                    return _applicationSettings ?? (_applicationSettings = new IsolatedStorageSettings());
                }
            }
        }

        public object this[string key]
        {
            get
            {
                if (key == null) throw new ArgumentNullException("key");
                lock (_values) { return _values[key]; }
            }
            set
            {
                if (key == null) throw new ArgumentNullException("key");
                lock (_values) { _values[key] = value; }
            }
        }

        public bool Contains(string key)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (_values) { return _values.ContainsKey(key); }
        }

        /// <summary>Throws if the key is already there, as a dictionary does.</summary>
        public void Add(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (_values) { _values.Add(key, value); }
        }

        /// <summary>Writes every value to the settings file.</summary>
        public void Save()
        {
            var root = new JsonObject();
            lock (_values)
            {
                foreach (var pair in _values)
                {
                    var entry = new JsonObject();
                    if (pair.Value != null)
                    {
                        Type type = pair.Value.GetType();
                        entry["type"] = type.FullName + ", " + type.Assembly.GetName().Name;
                        entry["value"] = JsonSerializer.SerializeToNode(pair.Value, type);
                    }
                    root[pair.Key] = entry;
                }
            }
            lock (Lock)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var writer = new Utf8JsonWriter(stream))
                {
                    root.WriteTo(writer);
                }
            }
        }

        private void Load()
        {
            JsonObject root;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return;
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (stream.Length == 0) return;
                    root = JsonNode.Parse(stream) as JsonObject;
                }
            }
            if (root == null) return;
            foreach (var pair in root)
            {
                var entry = pair.Value as JsonObject;
                if (entry == null) continue;
                JsonNode typeName = entry["type"];
                if (typeName == null)
                {
                    _values[pair.Key] = null;
                    continue;
                }
                Type type = FindType((string)typeName);
                // A value whose type is gone is left out, as if it had never been saved.
                if (type == null) continue;
                try
                {
                    _values[pair.Key] = entry["value"] == null ? null : entry["value"].Deserialize(type);
                }
                catch (JsonException) { }
                catch (NotSupportedException) { }
            }
        }

        /// <summary>Finds the type among the assemblies loaded beside this one (its load context).</summary>
        private static Type FindType(string name)
        {
            AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(IsolatedStorageSettings).Assembly) ?? AssemblyLoadContext.Default;
            using (context.EnterContextualReflection())
            {
                Type type = Type.GetType(name, false);
                if (type != null) return type;
            }
            int comma = name.LastIndexOf(", ", StringComparison.Ordinal);
            string fullName = comma < 0 ? name : name.Substring(0, comma);
            return context.Assemblies
                .Select(a => a.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
        }
    }
}
