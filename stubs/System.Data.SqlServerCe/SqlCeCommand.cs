// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A SQL statement on a SqlCeConnection. The T-SQL text is rewritten for SQLite
    /// (TSqlRewriter) when the command runs; SQLite errors come out as SqlCeException.
    /// </summary>
    public sealed class SqlCeCommand : DbCommand
    {
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
            this.transaction = transaction;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; }
        }

        public new SqlCeTransaction Transaction
        {
            get { return transaction; }
            set { transaction = value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlCeTransaction)value; }
        }

        public new SqlCeParameterCollection Parameters { get { return parameters; } }

        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        protected override DbParameter CreateDbParameter() { return new SqlCeParameter(); }

        public override void Prepare() { }

        public override void Cancel() { }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = BuildCommand())
            {
                try { return command.ExecuteNonQuery(); }
                catch (SqliteException e) { throw SqlCeException.From(e); }
            }
        }

        /// <summary>The first column of the first row, typed as SqlCeDataReader gives it; null when there is no row.</summary>
        public override object ExecuteScalar()
        {
            using (SqlCeDataReader reader = ExecuteReader())
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return Execute(CommandBehavior.Default);
        }

        private SqlCeDataReader Execute(CommandBehavior behavior)
        {
            SqliteCommand command = BuildCommand();
            try { return new SqlCeDataReader(command.ExecuteReader(behavior), command); }
            catch (SqliteException e)
            {
                command.Dispose();
                throw SqlCeException.From(e);
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Execute(behavior);
        }

        private SqliteCommand BuildCommand()
        {
            if (connection == null)
                throw new InvalidOperationException("The Connection property has not been initialized.");
            if (connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command requires an open connection. The connection's current state is " + connection.State + ".");
            if (string.IsNullOrEmpty(CommandText))
                throw new InvalidOperationException("The CommandText property has not been initialized.");

            var command = new SqliteCommand(TSqlRewriter.Rewrite(CommandText), connection.Inner);
            command.CommandTimeout = CommandTimeout;
            // SQLite transactions belong to the connection; a finished one is not passed on.
            if (transaction != null && transaction.Inner != null && transaction.Connection == connection)
                command.Transaction = transaction.Inner;
            foreach (SqlCeParameter parameter in parameters.Items)
                command.Parameters.Add(new SqliteParameter(SqlCeParameter.Normalize(parameter.ParameterName), parameter.SqliteValue()));
            return command;
        }
    }
}
