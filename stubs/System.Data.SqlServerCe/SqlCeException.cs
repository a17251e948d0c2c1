// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A database error. Every failure reported by SQLite is raised as this exception with
    /// ErrorCode E_FAIL (0x80004005, -2147467259), the HRESULT SQL Server Compact gives for
    /// missing tables and invalid values; the SQLite exception is the InnerException.
    /// </summary>
    [Serializable]
    public class SqlCeException : DbException
    {
        internal const int E_FAIL = -2147467259;

        public SqlCeException(string message, Exception innerException) : base(message, innerException)
        {
            HResult = E_FAIL;
        }

        internal static SqlCeException From(Exception e)
        {
            return e as SqlCeException ?? new SqlCeException(e.Message, e);
        }
    }
}
