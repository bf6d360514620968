// Stands in for the SQLiteDB plugin's table description (namespace SQLiteDatabase): a table name and its fields.
using System.Collections.Generic;

namespace SQLiteDatabase
{
    public sealed class DBSchema
    {
        internal struct Field
        {
            public string name;
            public SQLiteDB.DB_DataType type;
            public int size;
            public bool isNotNull;
            public bool isPrimaryKey;
            public bool isUnique;
        }

        internal readonly List<Field> Fields = new List<Field>();

        public DBSchema(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }

        /// size is the VARCHAR length (0: none); the flags are NOT NULL, PRIMARY KEY and UNIQUE.
        public void AddField(string fieldName, SQLiteDB.DB_DataType type, int size, bool isNotNull, bool isPrimaryKey, bool isUnique)
        {
            Fields.Add(new Field
            {
                name = fieldName,
                type = type,
                size = size,
                isNotNull = isNotNull,
                isPrimaryKey = isPrimaryKey,
                isUnique = isUnique
            });
        }
    }
}
