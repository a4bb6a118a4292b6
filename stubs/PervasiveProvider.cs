// Stand-in for the Pervasive ADO.NET provider (invariant "Pervasive.Data.SqlClient") and its server:
// runs the Pervasive SQL the repositories send on a SQLite file through Mono.Data.Sqlite, and
// returns values typed as Pervasive returns them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Pervasive.Data.SqlClient
{
    public sealed class PsqlFactory : DbProviderFactory
    {
        public static readonly PsqlFactory Instance = new PsqlFactory();

        public override DbConnection CreateConnection() => new PsqlConnection();
        public override DbCommand CreateCommand() => new PsqlCommand();
        /// <summary>
        /// Gives a Mono SqliteParameter, where the Pervasive provider's factory gives its own
        /// parameter type.
        /// </summary>
        public override DbParameter CreateParameter() => new SqliteParameter();
    }

    /// <summary>
    /// Opens the SQLite file "Database Name".db in the folder "Server Name" names; a server name
    /// that is no folder (such as localhost) means the program's folder.
    /// </summary>
    public sealed class PsqlConnection : DbConnection
    {
        private string _connectionString = string.Empty;

        internal SqliteConnection Inner { get; } = new SqliteConnection();

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value ?? string.Empty;
                var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
                var server = builder.TryGetValue("Server Name", out var s) ? (string)s : string.Empty;
                var folder = Directory.Exists(server) ? server : AppDomain.CurrentDomain.BaseDirectory;
                Inner.ConnectionString = "Data Source=" + FilePath(folder, builder.TryGetValue("Database Name", out var d) ? (string)d : "BELVEVIKINT");
            }
        }

        public static string FilePath(string folder, string database) => Path.Combine(folder, database + ".db");

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();

        public override void Open()
        {
            Inner.Open();
            // Another connection may be writing; wait for it instead of failing at once.
            using (var pragma = new SqliteCommand("PRAGMA busy_timeout = 10000;", Inner)) { pragma.ExecuteNonQuery(); }
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => new PsqlCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class PsqlCommand : DbCommand
    {
        private static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
        private static readonly Regex DeleteWithoutFrom = new Regex(@"^\s*delete\s+(?!from\b)", RegexOptions.IgnoreCase);
        private static readonly Regex DateAdd = new Regex(@"DateAdd\(\s*day\s*,\s*(-?\s*\d+)\s*,\s*(NOW\(\)|[^(),]+)\)", RegexOptions.IgnoreCase);
        private static readonly Regex Now = new Regex(@"\bNOW\(\)", RegexOptions.IgnoreCase);
        private static readonly Regex NewId = new Regex(@"\bNewId\(\)", RegexOptions.IgnoreCase);
        private static readonly Regex GuidText = new Regex(@"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");
        private static readonly Regex DateText = new Regex(@"^\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d+)?)?)?$");

        private readonly SqliteCommand _inner = new SqliteCommand();
        private PsqlConnection _connection;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        protected override DbTransaction DbTransaction { get => _inner.Transaction; set => _inner.Transaction = (SqliteTransaction)value; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = (PsqlConnection)value;
                _inner.Connection = _connection?.Inner;
            }
        }

        public override void Cancel() => _inner.Cancel();
        /// <summary>
        /// Prepare does nothing in this stub.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqliteParameter();

        public override int ExecuteNonQuery()
        {
            Bind();
            return _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        /// <summary>
        /// Reads every row, typing each value as Pervasive does: integers as Int32, text holding a
        /// Guid or a date as Guid or DateTime.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Bind();
            var rows = new List<object[]>();
            using (var reader = _inner.ExecuteReader())
            {
                var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                while (reader.Read())
                {
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Pervasive(reader.GetValue(i))).ToArray());
                }

                var table = new DataTable();
                for (int i = 0; i < names.Length; i++)
                {
                    var value = rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull));
                    table.Columns.Add(names[i], value?.GetType() ?? Pervasive(reader.GetFieldType(i)));
                }
                rows.ForEach(r => table.Rows.Add(r));
                return table.CreateDataReader();
            }
        }

        private static Type Pervasive(Type type) => type == typeof(long) ? typeof(int) : type;

        private static object Pervasive(object value)
        {
            switch (value)
            {
                case long l:
                    return (int)l;
                case string s when GuidText.IsMatch(s):
                    return Guid.Parse(s);
                case string s when DateText.IsMatch(s):
                    return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return value ?? DBNull.Value;
            }
        }

        /// <summary>
        /// Puts the Pervasive SQL into SQLite's dialect and binds the parameters by position, Guids
        /// as the text SQL literals hold.
        /// </summary>
        private void Bind()
        {
            var sql = CommandText;
            var tops = Top.Matches(sql).Cast<Match>().Reverse();
            foreach (var top in tops)
            {
                int depth = 0, end = top.Index + top.Length;
                for (; end < sql.Length; end++)
                {
                    var c = sql[end];
                    if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) break;
                    else if (c == ';' && depth == 0) break;
                }
                sql = sql.Substring(0, end) + " LIMIT " + top.Groups[1].Value + " " + sql.Substring(end);
                sql = sql.Substring(0, top.Index) + "SELECT " + sql.Substring(top.Index + top.Length);
            }
            sql = DeleteWithoutFrom.Replace(sql, "DELETE FROM ");
            sql = DateAdd.Replace(sql, m => $"datetime({m.Groups[2].Value}, '{m.Groups[1].Value.Replace(" ", "")} day')");
            sql = Now.Replace(sql, "datetime('now', 'localtime')");
            sql = NewId.Replace(sql, "lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-4' || substr(hex(randomblob(2)), 2) || '-a' || substr(hex(randomblob(2)), 2) || '-' || hex(randomblob(6)))");
            _inner.CommandText = sql;

            foreach (SqliteParameter parameter in _inner.Parameters)
            {
                // Clearing the names makes SQLite bind the parameters by position, in the order
                // they were added.
                parameter.ParameterName = null;
                if (parameter.Value is Guid guid)
                {
                    parameter.DbType = DbType.String;
                    parameter.Value = guid.ToString();
                }
                else if (parameter.Value is DateTime date)
                {
                    parameter.DbType = DbType.String;
                    parameter.Value = date.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
        }
    }
}
