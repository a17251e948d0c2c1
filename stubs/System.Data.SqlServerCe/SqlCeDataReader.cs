// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Reads the rows of a SqlCeCommand. Values keep the types SQL Server Compact gives:
    /// Mono.Data.Sqlite boxes a value by the column's declared type (INT → Int32, INTEGER → Int64,
    /// DATETIME → DateTime, ...) and an expression by the stored value, so
    /// - integers (INTEGER columns such as IDENTITY ids, COUNT, MAX, SUM, last_insert_rowid())
    ///   come back as Int32 when they fit, except from columns declared BIGINT;
    /// - an expression whose text is an ISO date and time ("yyyy-MM-dd HH:mm:ss[.f]", e.g.
    ///   MAX(DATA) or GETDATE()) comes back as DateTime.
    /// GetFieldType follows the same rules, so DataAdapter.Fill builds its columns with these types;
    /// for that the first row is read ahead, and an expression column takes its type from it (text
    /// when there is no row).
    /// </summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        private static readonly Regex IsoDateTime = new Regex(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}:\d{2}(\.\d{1,7})?$", RegexOptions.Compiled);

        private readonly SqliteDataReader inner;
        private readonly SqliteCommand command;
        // The row the inner reader stands on was read ahead and not yet handed out by Read().
        private bool readAhead;
        // The inner reader stands on a row.
        private bool onRow;
        private bool hasRows;

        internal SqlCeDataReader(SqliteDataReader inner, SqliteCommand command)
        {
            this.inner = inner;
            this.command = command;
            ReadAhead();
        }

        private void ReadAhead()
        {
            onRow = hasRows = inner.FieldCount > 0 && inner.Read();
            readAhead = true;
        }

        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return hasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override bool Read()
        {
            if (readAhead)
            {
                readAhead = false;
                return onRow;
            }
            try { return onRow = inner.Read(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public override bool NextResult()
        {
            try
            {
                if (!inner.NextResult()) return false;
                ReadAhead();
                return true;
            }
            catch (SqliteException e) { throw SqlCeException.From(e); }
        }

        public override void Close()
        {
            if (!inner.IsClosed) inner.Close();
            command.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override string GetName(int ordinal) { return inner.GetName(ordinal); }

        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }

        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }

        public override Type GetFieldType(int ordinal)
        {
            Type type = inner.GetFieldType(ordinal);
            if (type == typeof(long) && !IsBigInt(ordinal)) return typeof(int);
            if (type == typeof(string) && onRow && IsExpression(ordinal) && !inner.IsDBNull(ordinal) && IsoDateTime.IsMatch(inner.GetString(ordinal)))
                return typeof(DateTime);
            // With no row an expression has no type in SQLite; SQL Server Compact types a constant such as 'NO' AS FLAG as text.
            if (!onRow && IsExpression(ordinal)) return typeof(string);
            return type;
        }

        public override object GetValue(int ordinal)
        {
            if (readAhead) throw new InvalidOperationException("No current row.");
            object value;
            try { value = inner.GetValue(ordinal); }
            catch (Exception e) when (e is SqliteException || e is FormatException)
            {
                throw SqlCeException.From(e);
            }
            if (value is long)
            {
                long l = (long)value;
                if (l >= int.MinValue && l <= int.MaxValue && !IsBigInt(ordinal)) return (int)l;
            }
            else if (value is string && IsExpression(ordinal) && IsoDateTime.IsMatch((string)value))
            {
                return DateTime.Parse(((string)value).Replace('T', ' '), CultureInfo.InvariantCulture);
            }
            return value;
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++) values[i] = GetValue(i);
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            if (readAhead) throw new InvalidOperationException("No current row.");
            return inner.IsDBNull(ordinal);
        }

        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture); }

        public override string GetString(int ordinal)
        {
            object value = GetValue(ordinal);
            if (value is DBNull) throw new InvalidCastException("The value is DBNull.");
            return value as string ?? Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override DataTable GetSchemaTable()
        {
            DataTable schema = inner.GetSchemaTable();
            if (schema == null || !schema.Columns.Contains("DataType")) return schema;
            for (int i = 0; i < schema.Rows.Count && i < FieldCount; i++)
                schema.Rows[i]["DataType"] = GetFieldType(i);
            return schema;
        }

        private bool IsBigInt(int ordinal)
        {
            return string.Equals(inner.GetDataTypeName(ordinal), "BIGINT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A column with no declared type: an expression such as MAX(DATA) or GETDATE().</summary>
        private bool IsExpression(int ordinal)
        {
            return string.IsNullOrEmpty(inner.GetDataTypeName(ordinal));
        }
    }
}
