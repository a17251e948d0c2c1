// Stands in for SQL Server Compact (System.Data.SqlServerCe) over SQLite (Mono.Data.Sqlite).
using System;
using System.Data.Common;
using System.Globalization;

namespace System.Data.SqlServerCe
{
    /// <summary>A named parameter of a SqlCeCommand.</summary>
    public sealed class SqlCeParameter : DbParameter
    {
        private string parameterName = "";
        private object value;
        private SqlDbType sqlDbType = SqlDbType.NVarChar;
        private bool typeSet;

        public SqlCeParameter() { }

        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public SqlCeParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public override string ParameterName
        {
            get { return parameterName; }
            set { parameterName = value ?? ""; }
        }

        public override object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public SqlDbType SqlDbType
        {
            get { return typeSet ? sqlDbType : TypeOfValue(value); }
            set { sqlDbType = value; typeSet = true; }
        }

        public override DbType DbType
        {
            get
            {
                switch (SqlDbType)
                {
                    case SqlDbType.Int: return DbType.Int32;
                    case SqlDbType.BigInt: return DbType.Int64;
                    case SqlDbType.SmallInt: return DbType.Int16;
                    case SqlDbType.TinyInt: return DbType.Byte;
                    case SqlDbType.Bit: return DbType.Boolean;
                    case SqlDbType.Float: return DbType.Double;
                    case SqlDbType.Real: return DbType.Single;
                    case SqlDbType.Decimal: return DbType.Decimal;
                    case SqlDbType.Money: return DbType.Currency;
                    case SqlDbType.DateTime: return DbType.DateTime;
                    case SqlDbType.Image:
                    case SqlDbType.VarBinary:
                    case SqlDbType.Binary: return DbType.Binary;
                    case SqlDbType.UniqueIdentifier: return DbType.Guid;
                    default: return DbType.String;
                }
            }
            set
            {
                switch (value)
                {
                    case DbType.Int32: SqlDbType = SqlDbType.Int; break;
                    case DbType.Int64: SqlDbType = SqlDbType.BigInt; break;
                    case DbType.Int16: SqlDbType = SqlDbType.SmallInt; break;
                    case DbType.Byte: SqlDbType = SqlDbType.TinyInt; break;
                    case DbType.Boolean: SqlDbType = SqlDbType.Bit; break;
                    case DbType.Double: SqlDbType = SqlDbType.Float; break;
                    case DbType.Single: SqlDbType = SqlDbType.Real; break;
                    case DbType.Decimal: SqlDbType = SqlDbType.Decimal; break;
                    case DbType.Currency: SqlDbType = SqlDbType.Money; break;
                    case DbType.Date:
                    case DbType.DateTime: SqlDbType = SqlDbType.DateTime; break;
                    case DbType.Binary: SqlDbType = SqlDbType.VarBinary; break;
                    case DbType.Guid: SqlDbType = SqlDbType.UniqueIdentifier; break;
                    default: SqlDbType = SqlDbType.NVarChar; break;
                }
            }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override void ResetDbType()
        {
            typeSet = false;
        }

        /// <summary>The name as the SQL text writes it: a name given without '@' gets one.</summary>
        internal static string Normalize(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            char first = name[0];
            return first == '@' || first == ':' || first == '$' ? name : "@" + name;
        }

        /// <summary>
        /// The value handed to SQLite: null becomes DBNull, enums their number, DateTime ISO text
        /// ("yyyy-MM-dd HH:mm:ss[.fff]", the fraction without trailing zeros, as GETDATE() is written)
        /// that SQLite compares in date order and that reads back as DateTime in DATETIME columns;
        /// text set on a DateTime parameter is read in the current culture.
        /// </summary>
        internal object SqliteValue()
        {
            object v = value;
            if (v == null || v == DBNull.Value) return DBNull.Value;
            if (typeSet)
            {
                try { v = Coerce(v, sqlDbType); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    throw new SqlCeException("Invalid value for parameter " + parameterName + ": " + e.Message, e);
                }
            }
            if (v is Enum) return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            if (v is DateTime) return IsoText((DateTime)v);
            if (v is DateTimeOffset) return IsoText(((DateTimeOffset)v).DateTime);
            if (v is char) return v.ToString();
            return v;
        }

        internal static string IsoText(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
        }

        private static object Coerce(object v, SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.DateTime:
                case SqlDbType.SmallDateTime:
                    return v is string ? DateTime.Parse((string)v, CultureInfo.CurrentCulture) : Convert.ToDateTime(v, CultureInfo.CurrentCulture);
                case SqlDbType.Int: return v is Enum ? v : Convert.ToInt32(v, CultureInfo.CurrentCulture);
                case SqlDbType.BigInt: return Convert.ToInt64(v, CultureInfo.CurrentCulture);
                case SqlDbType.SmallInt: return Convert.ToInt16(v, CultureInfo.CurrentCulture);
                case SqlDbType.Float: return Convert.ToDouble(v, CultureInfo.CurrentCulture);
                case SqlDbType.Real: return Convert.ToSingle(v, CultureInfo.CurrentCulture);
                case SqlDbType.Decimal:
                case SqlDbType.Money: return Convert.ToDecimal(v, CultureInfo.CurrentCulture);
                case SqlDbType.Bit: return Convert.ToBoolean(v, CultureInfo.CurrentCulture);
                case SqlDbType.NVarChar:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.VarChar:
                case SqlDbType.Char:
                case SqlDbType.Text:
                    return v is DateTime ? IsoText((DateTime)v) : Convert.ToString(v, CultureInfo.CurrentCulture);
                default: return v;
            }
        }

        private static SqlDbType TypeOfValue(object v)
        {
            if (v is int || v is Enum) return SqlDbType.Int;
            if (v is long) return SqlDbType.BigInt;
            if (v is short) return SqlDbType.SmallInt;
            if (v is byte) return SqlDbType.TinyInt;
            if (v is bool) return SqlDbType.Bit;
            if (v is double) return SqlDbType.Float;
            if (v is float) return SqlDbType.Real;
            if (v is decimal) return SqlDbType.Decimal;
            if (v is DateTime) return SqlDbType.DateTime;
            if (v is byte[]) return SqlDbType.Image;
            if (v is Guid) return SqlDbType.UniqueIdentifier;
            return SqlDbType.NVarChar;
        }
    }
}
