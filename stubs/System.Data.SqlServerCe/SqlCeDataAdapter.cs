// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Fills DataSets and DataTables from a SqlCeCommand. Fill opens a closed connection itself
    /// and closes it again afterwards (DbDataAdapter's behaviour).
    /// </summary>
    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter() { }

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public new SqlCeCommand SelectCommand
        {
            get { return (SqlCeCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }
}
