/*
 * Holds the program's single SQLite connection behind static pass-through methods. Open must be
 * called before any of them. It creates any missing tables and seeds the settings row, which other
 * code reads with "SELECT * FROM system_config".
 */
using SQLite;
using TalvoDor.SmartGlyc.Models.Database;
using TalvoDor.SmartGlyc.Models.Mobile;

namespace TalvoDor.SmartGlyc.Database.SQLiteUtlis
{
    /// <summary>
    /// The program's one connection to its SQLite file.
    /// </summary>
    public static class ConfigDBConnection
    {
        /// <summary>
        /// Stays null until Open runs, so any call made earlier fails on a null connection.
        /// </summary>
        private static SQLiteConnection _connection = null!;

        public static void Open(string path)
        {
            // Opening again closes the previous connection before replacing it.
            _connection?.Close();
            _connection = new SQLiteConnection(path);
            // sqlite-net's CreateTable creates a table only if it is missing, and adds any missing
            // columns to an existing one, so this is safe on every start.
            _connection.CreateTable<User>();
            _connection.CreateTable<Patients>();
            _connection.CreateTable<PatientsMeterData>();
            _connection.CreateTable<MeterData>();
            _connection.CreateTable<SystemConfig>();
            _connection.CreateTable<SystemConfigData>();
            _connection.CreateTable<Device>();
            // Inserts one system_config row, only when the table is empty. It uses the language
            // "en-US" and a new SystemConfigData's defaults for the other settings.
            if (_connection.Table<SystemConfig>().Count() == 0)
            {
                var print = new SystemConfigData();
                _connection.Execute("INSERT INTO system_config (language, date_format, unit, default_paper_size, print_top, print_bottom, printer_conn_type) VALUES (?, ?, ?, ?, ?, ?, ?)",
                    "en-US", print.DateFormat, print.Unit, print.DefaultPaperSize, print.PrintTop, print.PrintBottom, print.PrinterConnType);
            }
        }

        public static List<T> Query<T>(string query, params object[] args) where T : new() => _connection.Query<T>(query, args);

        public static TableQuery<T> Table<T>() where T : new() => _connection.Table<T>();

        public static int Insert(object obj) => _connection.Insert(obj);

        public static int Update(object obj) => _connection.Update(obj);

        public static int Delete(object obj) => _connection.Delete(obj);
    }
}
