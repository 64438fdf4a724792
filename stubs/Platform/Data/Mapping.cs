// Stand-in for LINQ to SQL's mapping attributes (System.Data.Linq.Mapping) as the app's entity
// classes use them: [Table] marks an entity class, [Column] a stored property; the DataContext
// stand-in (DataContext.cs) reads them to store rows and to assign identity keys on insert.
using System;

namespace System.Data.Linq.Mapping
{
    /// <summary>When a member marked IsDbGenerated is read back from the database.</summary>
    public enum AutoSync
    {
        Default = 0,
        Always = 1,
        Never = 2,
        OnInsert = 3,
        OnUpdate = 4
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed partial class TableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed partial class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        /// <summary>The database assigns the value on insert (an identity column).</summary>
        public bool IsDbGenerated { get; set; }
        /// <summary>Kept for the record; the stand-in stores values by their CLR type.</summary>
        public string DbType { get; set; }
        public bool CanBeNull { get; set; }
        public AutoSync AutoSync { get; set; }
    }
}
