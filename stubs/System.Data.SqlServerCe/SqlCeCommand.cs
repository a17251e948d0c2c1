// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A SQL statement on a SqlCeConnection. The T-SQL text is rewritten for SQLite
    /// (TSqlRewriter) when the command runs; SQLite errors come out as SqlCeException. it-IT date
    /// text bound to a DATETIME column of an INSERT/UPDATE is stored as ISO text, and it-IT number
    /// text ("1200,5") bound to a numeric column as that number, and a number bound to a NUMERIC(p,s)
    /// column rounded to its scale, as SQL Server Compact converts them.
    /// SQL Server Compact locks rows, so a write from a second connection goes through while another
    /// connection holds a transaction open on the same file; SQLite locks the whole file, so such a
    /// write runs inside that open transaction.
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

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            return Execute(behavior);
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

            SqlCeTransaction open = transaction == null && !Query.IsMatch(CommandText) ? connection.TransactionOfAnother() : null;
            var command = new SqliteCommand(TSqlRewriter.Rewrite(CommandText), open != null ? open.Connection.Inner : connection.Inner);
            command.CommandTimeout = CommandTimeout;
            // SQLite transactions belong to the connection; a finished one is not passed on.
            if (open != null)
                command.Transaction = open.Inner;
            else if (transaction != null && transaction.Inner != null && transaction.Connection == connection)
                command.Transaction = transaction.Inner;
            Dictionary<string, string> targets = null;
            foreach (SqlCeParameter parameter in parameters.Items)
            {
                string name = SqlCeParameter.Normalize(parameter.ParameterName);
                object value = parameter.SqliteValue();
                string text = value as string;
                if (text != null ? ItalianDate.IsMatch(text) || ItalianNumber.IsMatch(text) : value is double || value is float || value is decimal)
                {
                    if (targets == null) targets = ColumnTargets(command);
                    string type;
                    if (targets.TryGetValue(name, out type)) value = ToColumnType(value, type);
                }
                command.Parameters.Add(new SqliteParameter(name, value));
            }
            return command;
        }

        private static readonly Regex ItalianDate = new Regex(@"^\d{2}/\d{2}/\d{4}(\s+\d{2}:\d{2}(:\d{2})?)?$");
        private static readonly Regex ItalianNumber = new Regex(@"^-?\d+(,\d+)?$");
        private static readonly Regex NumericType = new Regex(@"^(NUMERIC|DECIMAL|FLOAT|REAL|MONEY)\b");
        private static readonly Regex Query = new Regex(@"^\s*SELECT\b", RegexOptions.IgnoreCase);
        private static readonly Regex InsertForm = new Regex(@"^\s*INSERT\s+INTO\s*\[?(\w+)\]?\s*\(([^)]*)\)\s*VALUES\s*\((.*)\)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex NumericScale = new Regex(@"^(NUMERIC|DECIMAL)\s*\(\s*\d+\s*,\s*(\d+)\s*\)");
        private static readonly Regex UpdateForm = new Regex(@"^\s*UPDATE\s*\[?(\w+)\]?\s*SET\b\s*(.*?)(\bWHERE\b.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Assignment = new Regex(@"\[?(\w+)\]?\s*=\s*(@\w+)\s*$");

        /// <summary>
        /// it-IT date or number text, or a number, as SQL Server Compact stores it in a column of that
        /// type: a number in a NUMERIC(p,s) column rounded to s decimals; else the value itself.
        /// </summary>
        private static object ToColumnType(object value, string type)
        {
            string text = value as string;
            DateTime date;
            decimal number;
            if (text != null && (type == "DATETIME" || type == "SMALLDATETIME") && DateTime.TryParseExact(Regex.Replace(text, @"\s+", " "),
                    new[] { "dd/MM/yyyy", "dd/MM/yyyy HH:mm", "dd/MM/yyyy HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (text != null && NumericType.IsMatch(type) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.GetCultureInfo("it-IT"), out number))
                value = number;
            Match scale = NumericScale.Match(type);
            if (scale.Success && !(value is string))
                return Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), int.Parse(scale.Groups[2].Value, CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero);
            return value;
        }

        /// <summary>
        /// The parameters that a simple INSERT INTO T (cols) VALUES (@p, ...) or UPDATE T SET col = @p
        /// stores straight into a column of T, with that column's declared type (upper case).
        /// SQL Server Compact converts text bound there to the column's type; SQLite keeps the text.
        /// </summary>
        private Dictionary<string, string> ColumnTargets(SqliteCommand command)
        {
            var targets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var pairs = new List<KeyValuePair<string, string>>();
            string table = null;
            Match m = InsertForm.Match(CommandText);
            if (m.Success)
            {
                table = m.Groups[1].Value;
                string[] columns = m.Groups[2].Value.Split(',');
                List<string> values = TopLevelItems(m.Groups[3].Value);
                for (int i = 0; i < columns.Length && i < values.Count; i++)
                    if (values[i].StartsWith("@", StringComparison.Ordinal) && Regex.IsMatch(values[i], @"^@\w+$"))
                        pairs.Add(new KeyValuePair<string, string>(columns[i].Trim().Trim('[', ']'), values[i]));
            }
            else if ((m = UpdateForm.Match(CommandText)).Success)
            {
                table = m.Groups[1].Value;
                foreach (string item in TopLevelItems(m.Groups[2].Value))
                {
                    Match a = Assignment.Match(item);
                    if (a.Success) pairs.Add(new KeyValuePair<string, string>(a.Groups[1].Value, a.Groups[2].Value));
                }
            }
            if (pairs.Count == 0) return targets;

            Dictionary<string, string> types;
            if (!connection.ColumnTypes.TryGetValue(table, out types))
            {
                types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (var pragma = new SqliteCommand("PRAGMA table_info(\"" + table + "\")", command.Connection, command.Transaction))
                using (var reader = pragma.ExecuteReader())
                    while (reader.Read())
                        types[Convert.ToString(reader["name"])] = Convert.ToString(reader["type"]).ToUpperInvariant();
                // A table not there yet is asked again next time.
                if (types.Count > 0) connection.ColumnTypes[table] = types;
            }
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                string type;
                if (types.TryGetValue(pair.Key, out type)) targets[pair.Value] = type;
            }
            return targets;
        }

        /// <summary>The items of a comma-separated list, cut only at commas outside parentheses and quotes.</summary>
        private static List<string> TopLevelItems(string list)
        {
            var items = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= list.Length; i++)
            {
                if (i == list.Length || (!quoted && depth == 0 && list[i] == ','))
                {
                    items.Add(list.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (list[i] == '\'') quoted = !quoted;
                else if (!quoted && list[i] == '(') depth++;
                else if (!quoted && list[i] == ')') depth--;
            }
            return items;
        }
    }
}
