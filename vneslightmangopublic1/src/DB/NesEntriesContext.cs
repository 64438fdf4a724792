/*
 * Describes the local database for LINQ to SQL: three tables of game entries, keyboard button
 * mappings and save states, opened by the connection string passed in.
 */
using System.Data.Linq;

namespace vneslightmangopublic1.DB
{
    public class NesEntriesContext : DataContext
    {
        public static string DBConnectionString = "Data Source=isostore:/nesdbv2.sdf";

        public Table<NesEntry> NesEntries;
        public Table<HardwareKeyboardButton> HardwareKeyboardConfig;
        public Table<SaveState> SaveStates;

        public NesEntriesContext(string connectionString) : base(connectionString) { }

        public bool HasChanged { get; set; }
    }
}
