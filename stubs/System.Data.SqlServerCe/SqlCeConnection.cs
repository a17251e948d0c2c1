// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to a database file. The SQL Server Compact connection string
    /// ("Data Source=&lt;path&gt;;Persist Security Info=True;") is mapped onto a SQLite connection
    /// on the same file; Password and the other SQL Server Compact keys are dropped. The file is
    /// created when it does not exist.
    /// </summary>
    public sealed class SqlCeConnection : DbConnection
    {
        private string connectionString = "";
        private SqliteConnection inner;

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner { get { return inner; } }

        /// <summary>The declared type of each column of each table (PRAGMA table_info), read once per table while the connection lives.</summary>
        internal readonly Dictionary<string, Dictionary<string, string>> ColumnTypes = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The open transaction on each database file in this process.</summary>
        private static readonly Dictionary<string, SqlCeTransaction> openTransactions = new Dictionary<string, SqlCeTransaction>(StringComparer.Ordinal);

        /// <summary>The full path of the file, taken when the connection opens.</summary>
        private string fullPath;

        /// <summary>The transaction that another connection of this process holds open on the same file, or null.</summary>
        internal SqlCeTransaction TransactionOfAnother()
        {
            SqlCeTransaction open;
            lock (openTransactions)
                return openTransactions.TryGetValue(fullPath, out open) && open.Connection != null && open.Connection != this
                    && open.Connection.State == ConnectionState.Open ? open : null;
        }

        internal void TransactionEnded(SqlCeTransaction transaction)
        {
            lock (openTransactions)
            {
                SqlCeTransaction open;
                if (openTransactions.TryGetValue(fullPath, out open) && open == transaction) openTransactions.Remove(fullPath);
            }
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (State != ConnectionState.Closed)
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                connectionString = value ?? "";
            }
        }

        public override string Database { get { return ""; } }

        public override string DataSource { get { return FilePath(connectionString); } }

        public override string ServerVersion { get { return inner != null && inner.State == ConnectionState.Open ? inner.ServerVersion : ""; } }

        public override ConnectionState State { get { return inner != null ? inner.State : ConnectionState.Closed; } }

        public override void Open()
        {
            if (State == ConnectionState.Open)
                throw new InvalidOperationException("The connection is already open.");
            string path = FilePath(connectionString);
            if (path.Length == 0)
                throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            if (inner != null) inner.Dispose();
            fullPath = Path.GetFullPath(path);
            // Write-ahead logging ("Journal Mode", which Mono.Data.Sqlite sets on every open) lets
            // a reader on one connection run beside a writer on another, as SQL Server Compact's
            // row locking does.
            var sqlite = new DbConnectionStringBuilder();
            sqlite["Data Source"] = path;
            sqlite["Version"] = "3";
            sqlite["Journal Mode"] = "WAL";
            inner = new SqliteConnection(sqlite.ConnectionString);
            try
            {
                inner.Open();
            }
            catch (SqliteException e)
            {
                inner.Dispose();
                inner = null;
                throw SqlCeException.From(e);
            }
        }

        public override void Close()
        {
            if (inner != null)
            {
                inner.Close();
                inner.Dispose();
                inner = null;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("BeginTransaction requires an open connection.");
            SqlCeTransaction transaction;
            try { transaction = new SqlCeTransaction(this, inner.BeginTransaction()); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
            lock (openTransactions) openTransactions[fullPath] = transaction;
            return transaction;
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The file named by Data Source. Off Windows, backslashes become '/' and a drive letter
        /// ("c:") is dropped, as Mono does for file paths under MONO_IOMAP.
        /// </summary>
        private static string FilePath(string connectionString)
        {
            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            object value;
            string path = builder.TryGetValue("Data Source", out value) ? Convert.ToString(value).Trim() : "";
            if (Path.DirectorySeparatorChar == '/' && path.Length > 0)
            {
                path = path.Replace('\\', '/');
                if (path.Length >= 2 && path[1] == ':' && char.IsLetter(path[0]))
                    path = path.Substring(2);
            }
            return path;
        }
    }
}
