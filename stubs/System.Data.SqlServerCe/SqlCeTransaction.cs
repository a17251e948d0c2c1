// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>How SQL Server Compact flushes a commit to disk. SQLite always commits durably, so both behave alike.</summary>
    public enum CommitMode
    {
        Deferred = 0,
        Immediate = 1
    }

    /// <summary>A transaction on a SqlCeConnection, carried by a SQLite transaction.</summary>
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;
        private SqliteTransaction inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        /// <summary>The SQLite transaction while it is still open, else null.</summary>
        internal SqliteTransaction Inner { get { return inner; } }

        public new SqlCeConnection Connection { get { return inner != null ? connection : null; } }

        protected override DbConnection DbConnection { get { return Connection; } }

        public override IsolationLevel IsolationLevel { get { return IsolationLevel.Serializable; } }

        public override void Commit()
        {
            if (inner == null) throw new InvalidOperationException("The transaction has already been committed or rolled back.");
            try { inner.Commit(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
            Finish();
        }

        public void Commit(CommitMode mode)
        {
            Commit();
        }

        public override void Rollback()
        {
            if (inner == null) throw new InvalidOperationException("The transaction has already been committed or rolled back.");
            try { inner.Rollback(); }
            catch (SqliteException e) { throw SqlCeException.From(e); }
            Finish();
        }

        private void Finish()
        {
            connection.TransactionEnded(this);
            inner.Dispose();
            inner = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && inner != null)
            {
                // An open transaction is rolled back when it is disposed.
                connection.TransactionEnded(this);
                try { inner.Dispose(); } catch (SqliteException) { }
                inner = null;
            }
            base.Dispose(disposing);
        }
    }
}
