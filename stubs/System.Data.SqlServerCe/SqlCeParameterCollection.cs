// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    /// <summary>The parameters of a SqlCeCommand. Names are matched with or without the leading '@'.</summary>
    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        /// <summary>
        /// Holds a command's parameters in one list; every lookup by name goes through
        /// IndexOf(string), which walks that list and compares names after SqlCeParameter.Normalize
        /// without regard to case, and the name indexer throws IndexOutOfRangeException for a name
        /// not found.
        /// </summary>
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();
        private readonly object syncRoot = new object();

        internal IEnumerable<SqlCeParameter> Items { get { return items; } }

        public new SqlCeParameter this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public new SqlCeParameter this[string parameterName]
        {
            get
            {
                int index = IndexOf(parameterName);
                if (index < 0) throw new IndexOutOfRangeException("Parameter " + parameterName + " not found.");
                return items[index];
            }
            set
            {
                int index = IndexOf(parameterName);
                if (index < 0) throw new IndexOutOfRangeException("Parameter " + parameterName + " not found.");
                items[index] = value;
            }
        }

        public SqlCeParameter Add(SqlCeParameter value)
        {
            items.Add(value);
            return value;
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            return Add(new SqlCeParameter(parameterName, type));
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlCeParameter(parameterName, value));
        }

        public override int Add(object value)
        {
            items.Add((SqlCeParameter)value);
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values) Add(value);
        }

        public override void Clear() { items.Clear(); }

        public override bool Contains(object value) { return items.Contains(value as SqlCeParameter); }

        public override bool Contains(string value) { return IndexOf(value) >= 0; }

        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }

        public override int Count { get { return items.Count; } }

        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }

        public override int IndexOf(object value) { return items.IndexOf(value as SqlCeParameter); }

        public override int IndexOf(string parameterName)
        {
            string wanted = SqlCeParameter.Normalize(parameterName);
            for (int i = 0; i < items.Count; i++)
                if (string.Equals(SqlCeParameter.Normalize(items[i].ParameterName), wanted, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        public override void Insert(int index, object value) { items.Insert(index, (SqlCeParameter)value); }

        public override bool IsFixedSize { get { return false; } }

        public override bool IsReadOnly { get { return false; } }

        public override bool IsSynchronized { get { return false; } }

        public override void Remove(object value) { items.Remove((SqlCeParameter)value); }

        public override void RemoveAt(int index) { items.RemoveAt(index); }

        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }

        public override object SyncRoot { get { return syncRoot; } }

        protected override DbParameter GetParameter(int index) { return items[index]; }

        protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }

        protected override void SetParameter(int index, DbParameter value) { items[index] = (SqlCeParameter)value; }

        protected override void SetParameter(string parameterName, DbParameter value) { this[parameterName] = (SqlCeParameter)value; }
    }
}
