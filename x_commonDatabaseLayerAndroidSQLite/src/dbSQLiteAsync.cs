using System;
using System.Collections.Generic;
using SQLite;

namespace x_commonDatabaseLayerAndroidSQLite
{
    /// <summary>
    /// Runs queries and writes on the database file at the given path, one connection a call.
    /// </summary>
    public class dbSQLiteAsync
    {
        private string _dbPath;

        public dbSQLiteAsync(string dbPath)
        {
            _dbPath = dbPath;
        }

        /// <summary>
        /// The rows as objects of the mapped class. The query's ? placeholders bind to args in order.
        /// </summary>
        public List<object> GetDataTable(TableMapping mapping, string query, object[] args = null)
        {
            using (var db = new SQLiteConnection(_dbPath))
            {
                return db.Query(mapping, query, args ?? new object[0]);
            }
        }

        public bool Insert(object obj, Type type)
        {
            using (var db = new SQLiteConnection(_dbPath))
            {
                return db.Insert(obj, type) > 0;
            }
        }

        /// <summary>
        /// Updates the row with obj's primary key; false when there is none.
        /// </summary>
        public bool Update(object obj, Type type)
        {
            using (var db = new SQLiteConnection(_dbPath))
            {
                return db.Update(obj, type) > 0;
            }
        }
    }
}
