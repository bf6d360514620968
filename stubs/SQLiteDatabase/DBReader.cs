// Stands in for the SQLiteDB plugin's query result (namespace SQLiteDatabase): the rows of one Select or
// GetAllData, read forward one at a time, each value as text.
using System;
using System.Collections.Generic;

namespace SQLiteDatabase
{
    public sealed class DBReader : IDisposable
    {
        private List<Dictionary<string, string>> rows;
        private int current = -1;

        internal DBReader(List<Dictionary<string, string>> rows)
        {
            this.rows = rows;
        }

        /// Moves to the next row; false when there is none.
        public bool Read()
        {
            if (rows == null || current + 1 >= rows.Count)
                return false;
            current++;
            return true;
        }

        /// The current row's value of that column as text (null for NULL).
        public string GetStringValue(string fieldName)
        {
            if (rows == null || current < 0 || current >= rows.Count)
                throw new InvalidOperationException("DBReader: no current row; call Read first.");
            if (!rows[current].TryGetValue(fieldName, out string value))
                throw new ArgumentException($"DBReader: the row has no column '{fieldName}'.", nameof(fieldName));
            return value;
        }

        public void Dispose()
        {
            rows = null;
        }
    }
}
