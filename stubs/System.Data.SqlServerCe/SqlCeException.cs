// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A database error. Every failure reported by SQLite is raised as this exception with
    /// ErrorCode E_FAIL (0x80004005, -2147467259), the HRESULT SQL Server Compact gives for
    /// missing tables and invalid values; the SQLite exception is the InnerException. NativeError
    /// is 25016, SQL Server Compact's number for a duplicate value in a unique index, when SQLite
    /// refuses a row for a UNIQUE or PRIMARY KEY constraint, and 0 otherwise.
    /// </summary>
    [Serializable]
    public class SqlCeException : DbException
    {
        internal const int E_FAIL = -2147467259;
        internal const int DuplicateKey = 25016;

        public int NativeError { get; private set; }

        public SqlCeException(string message, Exception innerException) : base(message, innerException)
        {
            HResult = E_FAIL;
        }

        internal static SqlCeException From(Exception e)
        {
            SqliteException sqlite = e as SqliteException;
            bool duplicate = sqlite != null && sqlite.ErrorCode == SQLiteErrorCode.Constraint
                && (e.Message.Contains("UNIQUE") || e.Message.Contains("PRIMARY KEY"));
            return e as SqlCeException ?? new SqlCeException(e.Message, e) { NativeError = duplicate ? DuplicateKey : 0 };
        }
    }
}
