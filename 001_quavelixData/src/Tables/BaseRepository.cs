/*
 * Shares one SQLite connection among all repositories. The path is set through
 * SetConnectionParams, and the first read of Connection opens the database, drops the five tables
 * if CleanDbNow is set, and creates them. Both fields are static, so every repository of every
 * entity type uses the same connection.
 */
using SQLite;
using quavelix.Data.Shared;

namespace quavelix.Data.Tables
{
    public class BaseRepository
    {
        protected SQLiteConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = BuildConnection();
                }
                return _connection;
            }
        }

        private static string _dbPath;
        private static SQLiteConnection _connection;

        /// <summary>
        /// Must run before any repository first reads Connection. The path is read only when the
        /// connection is built, so a later change has no effect.
        /// </summary>
        public static void SetConnectionParams(string dbPath)
        {
            _dbPath = dbPath;
        }

        private static SQLiteConnection BuildConnection()
        {
            var connection = new SQLiteConnection(_dbPath);
            // When CleanDbNow is on, the five tables are dropped and the flag is reset, so the
            // drop happens once.
            if (PazarSettings.CleanDbNow)
            {
                connection.DropTable<Currencies>();
                connection.DropTable<Categories>();
                connection.DropTable<CarMakes>();
                connection.DropTable<Locations>();
                connection.DropTable<SystemSettings>();
                PazarSettings.CleanDbNow = false;
            }

            connection.CreateTable<Currencies>();
            connection.CreateTable<Categories>();
            connection.CreateTable<CarMakes>();
            connection.CreateTable<Locations>();
            
            connection.CreateTable<SystemSettings>();
            return connection;
        }
    }
}
