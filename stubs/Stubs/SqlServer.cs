// Stand-in for SQL Server, which these machines lack: an ADO.NET and Entity Framework 6 provider
// that hands storage and queries on to SQLite through Mono.Data.Sqlite. EF6's own
// SqlProviderServices writes the T-SQL; SqlServerDialect rewrites, in one place, the T-SQL forms
// that SQLite lacks; the reader hands values back in the types that EF6 asks for.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>The provider factory, registered under the connection string's providerName.</summary>
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection() => new SqlServerConnection();

        public override DbCommand CreateCommand() => new SqlServerCommand();

        public override DbParameter CreateParameter() => new SqlParameter();
    }

    /// <summary>EF6 provider services: SQL Server's manifest and T-SQL, run by SqlServerCommand.</summary>
    public sealed class SqlServerServices : DbProviderServices
    {
        public static readonly SqlServerServices Instance = new SqlServerServices();

        /// <summary>
        /// Fixed at "2008" without asking the server, unlike EF6's SQL Server provider, which opens
        /// the connection and derives the token from the server's version.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => "2008";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) =>
            SqlProviderServices.Instance.GetProviderManifest(manifestToken);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand sql = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var command = new SqlServerCommand { CommandText = sql.CommandText };
            DbParameter[] parameters = sql.Parameters.Cast<DbParameter>().ToArray();
            sql.Parameters.Clear();
            command.Parameters.AddRange(parameters);
            return CreateCommandDefinition(command);
        }
    }

    public sealed class SqlServerConnection : DbConnection
    {
        static SqlServerConnection()
        {
            foreach (Type function in typeof(SqlServerDialect).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
                SqliteFunction.RegisterFunction(function);
        }

        internal SqliteConnection Inner { get; private set; }

        public override string ConnectionString { get; set; }

        /// <summary>
        /// Always empty, whereas SqlConnection.Database gives the name of the current database.
        /// </summary>
        public override string Database => string.Empty;

        public override string DataSource => ConnectionString;

        /// <summary>
        /// A fixed "10.00", whereas SqlConnection reports the version of the server it is connected
        /// to.
        /// </summary>
        public override string ServerVersion => "10.00";

        public override ConnectionState State => Inner == null ? ConnectionState.Closed : ConnectionState.Open;

        protected override DbProviderFactory DbProviderFactory => SqlServerFactory.Instance;

        public override void Open()
        {
            Inner = new SqliteConnection(ConnectionString);
            Inner.Open();
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (Inner == null)
                return;
            Inner.Dispose();
            Inner = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        /// <summary>
        /// Does nothing, whereas SqlConnection.ChangeDatabase switches the connection to the named
        /// database.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
        }

        /// <summary>
        /// The requested isolation level is ignored and SQLite's default transaction is begun,
        /// whereas SqlConnection.BeginTransaction applies the level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            new SqlServerTransaction(this, Inner.BeginTransaction());

        protected override DbCommand CreateDbCommand() => new SqlServerCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlServerTransaction : DbTransaction
    {
        private readonly SqlServerConnection connection;

        internal SqlServerTransaction(SqlServerConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        protected override DbConnection DbConnection => connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A T-SQL command; its parameters may be any SqlParameter, bound by name and value.</summary>
    public sealed class SqlServerCommand : DbCommand, ICloneable
    {
        private readonly SqlCommand parameters = new SqlCommand();

        public override string CommandText { get; set; }

        /// <summary>
        /// Stored but never handed to SQLite and 0 by default, whereas SqlCommand defaults to 30
        /// seconds and stops a command that runs longer.
        /// </summary>
        public override int CommandTimeout { get; set; }

        /// <summary>
        /// Kept but ignored: the text is always run as SQL, whereas SqlCommand with StoredProcedure
        /// calls the named procedure.
        /// </summary>
        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection => parameters.Parameters;

        /// <summary>
        /// Does nothing, whereas SqlCommand.Cancel tries to stop a running command.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new SqlParameter();

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
                return command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (SqliteCommand command = ToSqlite())
                return command.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand command = ToSqlite();
            return new SqlServerDataReader(command, command.ExecuteReader());
        }

        public object Clone()
        {
            // Copies only the text, connection, transaction and parameters, whereas
            // SqlCommand.Clone also carries over CommandType, CommandTimeout and UpdatedRowSource.
            var clone = new SqlServerCommand { CommandText = CommandText, Connection = Connection, Transaction = Transaction };
            foreach (ICloneable parameter in Parameters)
                clone.Parameters.Add(parameter.Clone());
            return clone;
        }

        private SqliteCommand ToSqlite()
        {
            var command = new SqliteCommand(SqlServerDialect.ToSqlite(CommandText), ((SqlServerConnection)Connection).Inner,
                                            (Transaction as SqlServerTransaction)?.Inner);
            foreach (DbParameter parameter in Parameters)
            {
                string name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                command.Parameters.Add(new SqliteParameter(name, SqlServerDialect.ToSqliteValue(parameter.Value)));
            }
            return command;
        }
    }

    /// <summary>Reads SQLite's Int64, Double and text into the types that the caller asks for.</summary>
    public sealed class SqlServerDataReader : DbDataReader
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader reader;

        internal SqlServerDataReader(SqliteCommand command, SqliteDataReader reader)
        {
            this.command = command;
            this.reader = reader;
        }

        public override int FieldCount => reader.FieldCount;

        public override bool HasRows => reader.HasRows;

        public override bool IsClosed => reader.IsClosed;

        public override int RecordsAffected => reader.RecordsAffected;

        public override int Depth => 0;

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => reader.Read();

        public override bool NextResult() => reader.NextResult();

        public override void Close()
        {
            reader.Close();
            command.Dispose();
        }

        public override string GetName(int ordinal) => reader.GetName(ordinal);

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
                if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw new IndexOutOfRangeException(name);
        }

        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);

        public override Type GetFieldType(int ordinal) => reader.GetFieldType(ordinal);

        public override object GetValue(int ordinal) => reader.GetValue(ordinal);

        public override int GetValues(object[] values) => reader.GetValues(values);

        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);

        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) =>
            reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override DateTime GetDateTime(int ordinal) =>
            SqlServerDialect.ToDateTime(GetValue(ordinal)) ?? throw new InvalidCastException(GetName(ordinal));

        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override Guid GetGuid(int ordinal) => reader.GetGuid(ordinal);

        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture);

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    }

    /// <summary>The T-SQL forms that SQLite lacks, rewritten before a command runs, and the
    /// functions that stand in for SQL Server's own.</summary>
    public static class SqlServerDialect
    {
        private const RegexOptions Ci = RegexOptions.IgnoreCase;

        private static readonly string[] CompactDates = { "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm" };

        public static string ToSqlite(string sql)
        {
            sql = sql.Replace("[dbo].", string.Empty);
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = Regex.Replace(sql, @"\bINSERT\s+(?!INTO\b)", "INSERT INTO ", Ci);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Ci);
            sql = Regex.Replace(sql, @"\bLEN\s*\(", "LENGTH(", Ci);
            sql = Regex.Replace(sql, @"\bDATEDIFF\s*\(\s*day\s*,", "TSQL_DATEDIFF_DAY(", Ci);
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", Ci);
            if (sql.Contains("@@ROWCOUNT"))
                sql = Regex.Replace(sql, @"\r?\nSELECT\b", ";\nSELECT").Replace("@@ROWCOUNT", "changes()").Replace("scope_identity()", "last_insert_rowid()");

            // YEAR() and MONTH() give an INT in T-SQL, which compares with '2024' as with 2024.
            foreach (Match m in Regex.Matches(sql, @"\b(YEAR|MONTH)\s*\(", Ci).Cast<Match>().Reverse())
            {
                int close = End(sql, m.Index + m.Length);
                sql = sql.Substring(0, m.Index) + "CAST(" + sql.Substring(m.Index, close + 1 - m.Index) + " AS INT)" + sql.Substring(close + 1);
            }

            // CAST(x AS DATE), CAST(x AS DATETIME2): SQLite would read these types as numbers.
            foreach (Match m in Regex.Matches(sql, @"\bCAST\s*\(", Ci).Cast<Match>().Reverse())
            {
                int close = End(sql, m.Index + m.Length);
                string inner = sql.Substring(m.Index + m.Length, close - m.Index - m.Length);
                Match type = Regex.Match(inner, @"\s+AS\s+(date|datetime2?)\s*$", Ci);
                if (type.Success)
                    sql = sql.Substring(0, m.Index) + (type.Groups[1].Value.Equals("date", StringComparison.OrdinalIgnoreCase) ? "TSQL_DATE(" : "TSQL_DATETIME(") +
                          inner.Substring(0, type.Index) + ")" + sql.Substring(close + 1);
            }

            // SELECT TOP (n) ... becomes SELECT ... LIMIT n at the end of its own query.
            foreach (Match m in Regex.Matches(sql, @"(?<=\bSELECT\s+)TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))", Ci).Cast<Match>().Reverse())
            {
                int end = End(sql, m.Index + m.Length);
                sql = sql.Substring(0, m.Index) + sql.Substring(m.Index + m.Length, end - m.Index - m.Length) +
                      " LIMIT " + m.Groups[1].Value + m.Groups[2].Value + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>The ')' that closes the parenthesis open before from, else the end of the statement.</summary>
        private static int End(string sql, int from)
        {
            int depth = 0;
            for (int i = from; i < sql.Length; i++)
            {
                if (sql[i] == '(')
                    depth++;
                else if (sql[i] == ')' && --depth < 0)
                    return i;
                else if (sql[i] == ';' && depth == 0)
                    return i;
            }
            return sql.Length;
        }

        internal static object ToSqliteValue(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is DateTime date)
                return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is decimal number)
                return (double)number;
            return value;
        }

        /// <summary>A date from a DateTime or from text as T-SQL reads it, 'yyyyMMdd' included.</summary>
        public static DateTime? ToDateTime(object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (value is DateTime date)
                return date;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (DateTime.TryParseExact(text, CompactDates, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ||
                DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }

        [SqliteFunction(Name = "TSQL_DATE", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class TsqlDate : SqliteFunction
        {
            public override object Invoke(object[] args) => ToDateTime(args[0])?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        [SqliteFunction(Name = "TSQL_DATETIME", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class TsqlDateTime : SqliteFunction
        {
            public override object Invoke(object[] args) => ToDateTime(args[0])?.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        [SqliteFunction(Name = "TSQL_DATEDIFF_DAY", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class TsqlDateDiffDay : SqliteFunction
        {
            public override object Invoke(object[] args) => (ToDateTime(args[1])?.Date - ToDateTime(args[0])?.Date)?.Days;
        }

        [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Year : SqliteFunction
        {
            public override object Invoke(object[] args) => ToDateTime(args[0])?.Year;
        }

        [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        private sealed class Month : SqliteFunction
        {
            public override object Invoke(object[] args) => ToDateTime(args[0])?.Month;
        }
    }
}
