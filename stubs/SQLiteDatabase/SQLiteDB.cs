// Stands in for the SQLiteDB plugin's connection class (namespace SQLiteDatabase), over Microsoft.Data.Sqlite:
// one shared database file at DBLocation/DBName. Every call takes one lock, so the game's SQLite worker thread
// and the main thread can both use it; values always go in as parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using UnityEngine;

namespace SQLiteDatabase
{
    public sealed class SQLiteDB : IDisposable
    {
        public enum DB_DataType
        {
            DB_VARCHAR,
            DB_INT
        }

        public enum DB_Condition
        {
            Equal
        }

        public class DB_DataPair
        {
            public string fieldName;
            public string value;
        }

        public class DB_ConditionPair
        {
            public string fieldName;
            public string value;
            public DB_Condition condition;
        }

        private static readonly Lazy<SQLiteDB> instance = new Lazy<SQLiteDB>(() => new SQLiteDB());
        private readonly object gate = new object();
        private SqliteConnection connection;

        private SQLiteDB()
        {
            DBLocation = Application.persistentDataPath;
            DBName = "database.db";
        }

        public static SQLiteDB Instance => instance.Value;

        /// The folder that holds the database file.
        public string DBLocation { get; set; }

        /// The database file's name inside DBLocation.
        public string DBName { get; set; }

        /// Opens DBLocation/dbName. The default database is the copy of that name in StreamingAssets: it is copied
        /// in when the file is missing, or over it when overwrite is true. Without such a copy a missing file is
        /// created empty.
        public bool ConnectToDefaultDatabase(string dbName, bool overwrite)
        {
            lock (gate)
            {
                CloseConnection();
                DBName = dbName;
                Directory.CreateDirectory(DBLocation);
                string path = Path.Combine(DBLocation, dbName);
                string defaultCopy = Path.Combine(Application.streamingAssetsPath, dbName);
                if ((overwrite || !File.Exists(path)) && File.Exists(defaultCopy))
                    File.Copy(defaultCopy, path, true);

                var builder = new SqliteConnectionStringBuilder
                {
                    DataSource = path,
                    Mode = SqliteOpenMode.ReadWriteCreate,
                    Pooling = false
                };
                var opened = new SqliteConnection(builder.ToString());
                opened.Open();
                connection = opened;
                return true;
            }
        }

        /// Creates the table unless a table of that name exists.
        public void CreateTable(DBSchema schema)
        {
            var columns = new List<string>();
            foreach (DBSchema.Field field in schema.Fields)
            {
                var column = new StringBuilder(Quote(field.name)).Append(' ').Append(SqlType(field.type, field.size));
                if (field.isNotNull) column.Append(" NOT NULL");
                if (field.isUnique) column.Append(" UNIQUE");
                columns.Add(column.ToString());
            }
            List<string> keys = schema.Fields.Where(f => f.isPrimaryKey).Select(f => Quote(f.name)).ToList();
            if (keys.Count > 0)
                columns.Add("PRIMARY KEY (" + string.Join(", ", keys) + ")");
            Execute($"CREATE TABLE IF NOT EXISTS {Quote(schema.TableName)} ({string.Join(", ", columns)})", null);
        }

        public int Insert(string tableName, List<DB_DataPair> data)
        {
            var values = new List<object>();
            var names = new List<string>();
            foreach (DB_DataPair pair in data)
            {
                names.Add(Quote(pair.fieldName));
                values.Add(pair.value);
            }
            string placeholders = string.Join(", ", Enumerable.Range(0, values.Count).Select(i => "$p" + i));
            return Execute($"INSERT INTO {Quote(tableName)} ({string.Join(", ", names)}) VALUES ({placeholders})", values);
        }

        public int Update(string tableName, List<DB_DataPair> data, DB_ConditionPair condition)
        {
            var values = new List<object>();
            var sets = new List<string>();
            foreach (DB_DataPair pair in data)
            {
                sets.Add($"{Quote(pair.fieldName)} = $p{values.Count}");
                values.Add(pair.value);
            }
            string where = Where(condition, values);
            return Execute($"UPDATE {Quote(tableName)} SET {string.Join(", ", sets)}{where}", values);
        }

        /// The rows that meet the condition, with the given fields (all when fields is null).
        public DBReader Select(string tableName, List<string> fields, DB_ConditionPair condition)
        {
            string columns = fields == null || fields.Count == 0 ? "*" : string.Join(", ", fields.Select(Quote));
            var values = new List<object>();
            string where = Where(condition, values);
            return Query($"SELECT {columns} FROM {Quote(tableName)}{where}", values);
        }

        public DBReader GetAllData(string tableName)
        {
            return Query($"SELECT * FROM {Quote(tableName)}", null);
        }

        public int DeleteRow(string tableName, DB_ConditionPair condition)
        {
            var values = new List<object>();
            string where = Where(condition, values);
            return Execute($"DELETE FROM {Quote(tableName)}{where}", values);
        }

        /// Runs the caller's own SQL as given.
        public int ExecuteNonQuery(string query)
        {
            return Execute(query, null);
        }

        /// Closes the connection; ConnectToDefaultDatabase opens it again.
        public void Dispose()
        {
            lock (gate)
                CloseConnection();
        }

        private void CloseConnection()
        {
            if (connection == null)
                return;
            connection.Dispose();
            connection = null;
        }

        private int Execute(string sql, List<object> values)
        {
            lock (gate)
            {
                using (SqliteCommand command = Command(sql, values))
                    return command.ExecuteNonQuery();
            }
        }

        private DBReader Query(string sql, List<object> values)
        {
            lock (gate)
            {
                using (SqliteCommand command = Command(sql, values))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    // The rows are read out at once, so no statement stays open while the caller holds the reader.
                    var rows = new List<Dictionary<string, string>>();
                    while (reader.Read())
                    {
                        var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                        rows.Add(row);
                    }
                    return new DBReader(rows);
                }
            }
        }

        private SqliteCommand Command(string sql, List<object> values)
        {
            if (connection == null)
                throw new InvalidOperationException("SQLiteDB: no open database; call ConnectToDefaultDatabase first.");
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            if (values != null)
            {
                for (int i = 0; i < values.Count; i++)
                    command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        private static string Where(DB_ConditionPair condition, List<object> values)
        {
            if (condition == null)
                return string.Empty;
            // DB_Condition.Equal is the one condition there is.
            string clause = $" WHERE {Quote(condition.fieldName)} = $p{values.Count}";
            values.Add(condition.value);
            return clause;
        }

        private static string SqlType(DB_DataType type, int size)
        {
            switch (type)
            {
                case DB_DataType.DB_INT: return "INTEGER";
                default: return size > 0 ? $"VARCHAR({size})" : "VARCHAR";
            }
        }

        private static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";
    }
}
