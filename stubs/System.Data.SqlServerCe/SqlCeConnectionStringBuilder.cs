// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    /// <summary>Builds a SQL Server Compact connection string ("Data Source=&lt;file&gt;;...").</summary>
    public sealed class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlCeConnectionStringBuilder() { }

        public string DataSource
        {
            get { object value; return TryGetValue("Data Source", out value) ? (string)value : ""; }
            set { this["Data Source"] = value; }
        }
    }
}
