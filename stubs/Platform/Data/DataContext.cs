// Stand-in for LINQ to SQL on the phone (System.Data.Linq: DataContext, Table<T>, RefreshMode).
// The database is a file in isolated storage named by the connection string
// ("Data Source=isostore:/nesdbv2.sdf" -> file nesdbv2.sdf in the application's store) holding
// every table's rows as JSON: { "<table>": { "nextId": n, "rows": [ { "<column>": value } ] } }.
// A context reads the file when it is made and sees rows as of that load (or of its own submits
// and refreshes); tables are queried with LINQ to objects; inserts and deletes wait for
// SubmitChanges, which also writes the columns changed since the last load; identity keys
// ([Column(IsPrimaryKey = true, IsDbGenerated = true)]) are assigned on insert; one row object per
// key within one context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace System.Data.Linq
{
    public enum RefreshMode
    {
        /// <summary>Keeps every current value; the stored values become the originals.</summary>
        KeepCurrentValues = 0,
        /// <summary>Keeps the values changed since the last load; the others take the stored values.</summary>
        KeepChanges = 1,
        /// <summary>Puts the stored values back, dropping the changes.</summary>
        OverwriteCurrentValues = 2
    }

    public partial class DataContext : IDisposable
    {
        /// <summary>Guards the database files against contexts on several threads.</summary>
        internal static readonly object FileLock = new object();

        private readonly string _fileName;
        private readonly Dictionary<Type, ITableState> _tables = new Dictionary<Type, ITableState>();
        private readonly JsonObject _loaded;
        private bool _disposed;

        public DataContext(string connectionString)
        {
            if (connectionString == null) throw new ArgumentNullException("connectionString");
            _fileName = FileNameOf(connectionString);
            lock (FileLock) { _loaded = ReadFile(); }

            // Fill the derived context's Table<T> fields and properties.
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            foreach (FieldInfo field in GetType().GetFields(flags))
            {
                if (IsTableType(field.FieldType))
                    field.SetValue(this, GetTable(field.FieldType.GetGenericArguments()[0]));
            }
            foreach (PropertyInfo property in GetType().GetProperties(flags))
            {
                if (IsTableType(property.PropertyType) && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(this, GetTable(property.PropertyType.GetGenericArguments()[0]));
            }
        }

        private static bool IsTableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Table<>);
        }

        /// <summary>"Data Source=isostore:/name.sdf[;...]" -> "name.sdf".</summary>
        private static string FileNameOf(string connectionString)
        {
            string source = null;
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim();
                if (string.Equals(key, "Data Source", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(key, "DataSource", StringComparison.OrdinalIgnoreCase))
                    source = part.Substring(eq + 1).Trim();
            }
            if (source == null) source = connectionString.Trim();
            if (source.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase))
                source = source.Substring("isostore:".Length);
            source = source.Replace('\\', '/').TrimStart('/');
            if (source.Length == 0) throw new ArgumentException("The connection string names no database file.", "connectionString");
            return source;
        }

        private void CheckDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().Name);
        }

        public Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            return (Table<TEntity>)GetTable(typeof(TEntity));
        }

        private object GetTable(Type entityType)
        {
            CheckDisposed();
            lock (_tables)
            {
                ITableState table;
                if (!_tables.TryGetValue(entityType, out table))
                {
                    try
                    {
                        table = (ITableState)Activator.CreateInstance(typeof(Table<>).MakeGenericType(entityType),
                            BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                    _tables.Add(entityType, table);
                    // Rows as of this context's load.
                    lock (FileLock) { table.Load(_loaded); }
                }
                return table;
            }
        }

        public bool DatabaseExists()
        {
            CheckDisposed();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(_fileName);
            }
        }

        public void CreateDatabase()
        {
            CheckDisposed();
            lock (FileLock)
            {
                if (DatabaseExists())
                    throw new InvalidOperationException("Database '" + _fileName + "' already exists.");
                var db = new JsonObject();
                foreach (ITableState table in TablesSnapshot())
                    table.Load(db);
                WriteFile(db);
            }
        }

        /// <summary>
        /// Applies the pending inserts and deletes and the columns changed since the last load to
        /// the stored rows, and writes the file.
        /// </summary>
        public void SubmitChanges()
        {
            CheckDisposed();
            lock (FileLock)
            {
                JsonObject db = ReadFile();
                if (db == null)
                    throw new InvalidOperationException("Database '" + _fileName + "' does not exist.");
                foreach (ITableState table in TablesSnapshot())
                    table.Submit(db);
                WriteFile(db);
            }
        }

        /// <summary>Reads the entity's stored row again and applies it as the mode says.</summary>
        public void Refresh(RefreshMode mode, object entity)
        {
            CheckDisposed();
            if (entity == null) throw new ArgumentNullException("entity");
            ITableState table = TableFor(entity.GetType());
            if (table == null)
                throw new InvalidOperationException("Type '" + entity.GetType().Name + "' is not mapped as a table.");
            lock (FileLock)
            {
                JsonObject db = ReadFile();
                if (db != null)
                    table.Refresh(mode, entity, db);
            }
        }

        private ITableState TableFor(Type type)
        {
            lock (_tables)
            {
                ITableState table;
                if (_tables.TryGetValue(type, out table)) return table;
                foreach (var pair in _tables)
                {
                    if (pair.Key.IsAssignableFrom(type)) return pair.Value;
                }
            }
            if (type.GetCustomAttribute<TableAttribute>() != null)
                return (ITableState)GetTable(type);
            return null;
        }

        private List<ITableState> TablesSnapshot()
        {
            lock (_tables) { return _tables.Values.ToList(); }
        }

        private JsonObject ReadFile()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(_fileName)) return null;
                using (var stream = store.OpenFile(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (stream.Length == 0) return new JsonObject();
                    return JsonNode.Parse(stream) as JsonObject ?? new JsonObject();
                }
            }
        }

        private void WriteFile(JsonObject db)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = store.OpenFile(_fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var writer = new Utf8JsonWriter(stream))
                {
                    db.WriteTo(writer);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _disposed = true;
        }
    }

    internal interface ITableState
    {
        void Load(JsonObject db);
        void Submit(JsonObject db);
        void Refresh(RefreshMode mode, object entity, JsonObject db);
    }

    /// <summary>
    /// One mapped table in one context: the rows as loaded (queried with LINQ to objects), keyed by
    /// their primary key, with each row's values as of its last load kept to find changes.
    /// </summary>
    public sealed partial class Table<TEntity> : IQueryable<TEntity>, ITableState where TEntity : class
    {
        private sealed class Column
        {
            public PropertyInfo Property;
            public ColumnAttribute Attribute;
            public string Name { get { return Property.Name; } }
            public object Get(object entity) { return Property.GetValue(entity); }
            public void Set(object entity, object value) { Property.SetValue(entity, value); }
        }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions();

        private readonly DataContext _context;
        private readonly string _tableName;
        private readonly List<Column> _columns = new List<Column>();
        private readonly Column _key;
        private readonly List<TEntity> _rows = new List<TEntity>();
        private readonly Dictionary<object, TEntity> _byKey = new Dictionary<object, TEntity>();
        private readonly Dictionary<TEntity, object[]> _originals = new Dictionary<TEntity, object[]>(ReferenceEqualityComparer.Instance);
        private readonly List<TEntity> _pendingInserts = new List<TEntity>();
        private readonly List<TEntity> _pendingDeletes = new List<TEntity>();
        private readonly IQueryable<TEntity> _query;

        internal Table(DataContext context)
        {
            _context = context;
            Type type = typeof(TEntity);
            if (type.GetCustomAttribute<TableAttribute>() == null)
                throw new InvalidOperationException("Type '" + type.Name + "' is not mapped as a table.");
            // The stored table is always named after the class, and a Name given in [Table] is
            // ignored, unlike LINQ to SQL, which uses the attribute's Name when one is set.
            _tableName = type.Name;
            // Only properties are mapped here, and ColumnAttribute.Name is ignored because the
            // property name is the stored key. LINQ to SQL also maps [Column] fields and stores
            // under the attribute's Name when one is given.
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<ColumnAttribute>();
                if (attribute == null) continue;
                var column = new Column { Property = property, Attribute = attribute };
                _columns.Add(column);
                if (attribute.IsPrimaryKey)
                {
                    // A second key column throws in this stub, unlike LINQ to SQL, which takes
                    // several IsPrimaryKey columns together as one composite key.
                    if (_key != null) throw new InvalidOperationException("Type '" + type.Name + "' has more than one key column.");
                    _key = column;
                }
            }
            // A type with no key column cannot even be read in this stub. LINQ to SQL still
            // queries such a table and fails only when inserts, updates or deletes are submitted.
            if (_key == null)
                throw new InvalidOperationException("Type '" + type.Name + "' has no primary key column.");
            // Queries run as LINQ to objects over the loaded rows, so any method in a query runs
            // as ordinary .NET code. LINQ to SQL translates queries to SQL and throws
            // NotSupportedException for methods it cannot translate.
            _query = new EnumerableQuery<TEntity>(new RowsView(this));
        }

        /// <summary>Enumerates a copy of the rows, so a query may be walked while rows change.</summary>
        private sealed class RowsView : IEnumerable<TEntity>
        {
            private readonly Table<TEntity> _table;
            public RowsView(Table<TEntity> table) { _table = table; }
            public IEnumerator<TEntity> GetEnumerator()
            {
                TEntity[] copy;
                lock (_table._rows) { copy = _table._rows.ToArray(); }
                return ((IEnumerable<TEntity>)copy).GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        #region IQueryable

        public Type ElementType { get { return typeof(TEntity); } }
        public Expression Expression { get { return _query.Expression; } }
        public IQueryProvider Provider { get { return _query.Provider; } }
        public IEnumerator<TEntity> GetEnumerator() { return _query.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        #endregion

        #region Pending changes

        public void InsertOnSubmit(TEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            lock (_rows)
            {
                if (_pendingDeletes.Remove(entity)) return;
                if (_originals.ContainsKey(entity) || _pendingInserts.Contains(entity))
                    throw new InvalidOperationException("Cannot add an entity that already exists.");
                _pendingInserts.Add(entity);
            }
        }

        public void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            if (entities == null) throw new ArgumentNullException("entities");
            foreach (TSubEntity entity in entities.ToList())
                InsertOnSubmit(entity);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");
            lock (_rows)
            {
                if (_pendingInserts.Remove(entity)) return;
                if (!_originals.ContainsKey(entity))
                    throw new InvalidOperationException("Cannot remove an entity that has not been attached.");
                if (!_pendingDeletes.Contains(entity))
                    _pendingDeletes.Add(entity);
            }
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            if (entities == null) throw new ArgumentNullException("entities");
            foreach (TSubEntity entity in entities.ToList())
                DeleteOnSubmit(entity);
        }

        #endregion

        #region Storage

        private JsonObject StoredTable(JsonObject db, bool create)
        {
            var stored = db[_tableName] as JsonObject;
            if (stored == null && create)
            {
                stored = new JsonObject { ["nextId"] = 1, ["rows"] = new JsonArray() };
                db[_tableName] = stored;
            }
            return stored;
        }

        private object[] Values(TEntity entity)
        {
            var values = new object[_columns.Count];
            for (int i = 0; i < _columns.Count; i++)
                values[i] = _columns[i].Get(entity);
            return values;
        }

        private object ReadValue(JsonObject row, Column column)
        {
            JsonNode node;
            if (!row.TryGetPropertyValue(column.Name, out node) || node == null)
            {
                Type type = column.Property.PropertyType;
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return node.Deserialize(column.Property.PropertyType, JsonOptions);
        }

        private JsonNode WriteValue(object value, Column column)
        {
            return JsonSerializer.SerializeToNode(value, column.Property.PropertyType, JsonOptions);
        }

        private JsonObject FindRow(JsonArray rows, object key)
        {
            foreach (JsonNode node in rows)
            {
                var row = node as JsonObject;
                if (row != null && Equals(ReadValue(row, _key), key)) return row;
            }
            return null;
        }

        void ITableState.Load(JsonObject db)
        {
            if (db == null) return;
            JsonObject stored = StoredTable(db, true);
            lock (_rows)
            {
                foreach (JsonNode node in (JsonArray)stored["rows"])
                {
                    var row = node as JsonObject;
                    if (row == null) continue;
                    object key = ReadValue(row, _key);
                    if (_byKey.ContainsKey(key)) continue;
                    var entity = (TEntity)Activator.CreateInstance(typeof(TEntity), true);
                    foreach (Column column in _columns)
                        column.Set(entity, ReadValue(row, column));
                    _rows.Add(entity);
                    _byKey.Add(key, entity);
                    _originals[entity] = Values(entity);
                }
            }
        }

        void ITableState.Submit(JsonObject db)
        {
            JsonObject stored = StoredTable(db, true);
            var rows = (JsonArray)stored["rows"];
            lock (_rows)
            {
                // Updates: only the columns changed since the last load are written.
                foreach (TEntity entity in _rows)
                {
                    if (_pendingDeletes.Contains(entity)) continue;
                    object[] original = _originals[entity];
                    object[] current = Values(entity);
                    JsonObject row = null;
                    for (int i = 0; i < _columns.Count; i++)
                    {
                        if (Equals(original[i], current[i])) continue;
                        if (row == null) row = FindRow(rows, original[_columns.IndexOf(_key)]);
                        // No optimistic concurrency check is made here: a row deleted by another
                        // context silently takes no update, and stored values changed meanwhile
                        // are overwritten. LINQ to SQL throws ChangeConflictException in these
                        // cases.
                        if (row == null) break; // deleted meanwhile by another context
                        row[_columns[i].Name] = WriteValue(current[i], _columns[i]);
                    }
                    _originals[entity] = current;
                }

                // Inserts: the database assigns identity keys.
                int nextId = stored["nextId"] != null ? (int)stored["nextId"] : 1;
                foreach (TEntity entity in _pendingInserts)
                {
                    if (_key.Attribute.IsDbGenerated)
                    {
                        int maxId = 0;
                        foreach (JsonNode node in rows)
                        {
                            var row = node as JsonObject;
                            if (row != null) maxId = Math.Max(maxId, Convert.ToInt32(ReadValue(row, _key)));
                        }
                        int id = Math.Max(nextId, maxId + 1);
                        nextId = id + 1;
                        _key.Set(entity, Convert.ChangeType(id, _key.Property.PropertyType));
                    }
                    object key = _key.Get(entity);
                    if (FindRow(rows, key) != null)
                        throw new InvalidOperationException("Cannot insert a row with a key that is already stored in '" + _tableName + "'.");
                    var newRow = new JsonObject();
                    foreach (Column column in _columns)
                        newRow[column.Name] = WriteValue(column.Get(entity), column);
                    rows.Add(newRow);
                    _rows.Add(entity);
                    _byKey[key] = entity;
                    _originals[entity] = Values(entity);
                }
                _pendingInserts.Clear();
                stored["nextId"] = nextId;

                // Deletes.
                foreach (TEntity entity in _pendingDeletes)
                {
                    object key = _originals[entity][_columns.IndexOf(_key)];
                    JsonObject row = FindRow(rows, key);
                    if (row != null) rows.Remove(row);
                    _rows.Remove(entity);
                    _byKey.Remove(key);
                    _originals.Remove(entity);
                }
                _pendingDeletes.Clear();
            }
        }

        void ITableState.Refresh(RefreshMode mode, object item, JsonObject db)
        {
            var entity = item as TEntity;
            if (entity == null) return;
            object[] original;
            lock (_rows)
            {
                // Rows not loaded (such as pending inserts) have nothing stored to refresh from.
                if (!_originals.TryGetValue(entity, out original)) return;
            }
            JsonObject stored = StoredTable(db, false);
            if (stored == null) return;
            JsonObject row = FindRow((JsonArray)stored["rows"], original[_columns.IndexOf(_key)]);
            if (row == null) return;
            var refreshed = new object[_columns.Count];
            for (int i = 0; i < _columns.Count; i++)
            {
                Column column = _columns[i];
                object storedValue = ReadValue(row, column);
                object current = column.Get(entity);
                bool changed = !Equals(original[i], current);
                if (mode == RefreshMode.OverwriteCurrentValues || (mode == RefreshMode.KeepChanges && !changed))
                    column.Set(entity, storedValue);
                refreshed[i] = storedValue;
            }
            lock (_rows) { _originals[entity] = refreshed; }
        }

        #endregion
    }
}
