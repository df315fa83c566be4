// Stand-in for the Unibase host: the data layer (SQL builders and the SQLite context).
using System.Data;
using Microsoft.Data.Sqlite;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;

namespace Unibase.Data
{
    public partial class ConnectionInfo
    {
        public SqliteConnection Connection { get; set; }
    }

    public partial interface IDbContext
    {
        Task<DataTable> GetTableAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters);
        Task<int> ExecuteAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null);
    }

    /// <summary>The host's database: one SQLite connection and at most one open transaction on it.</summary>
    public partial class SqliteDbContext : IDbContext
    {
        private readonly SqliteConnection _connection;

        public SqliteDbContext(string connectionString)
        {
            _connection = new SqliteConnection(connectionString);
            _connection.Open();
        }

        public ConnectionInfo Connection => new ConnectionInfo { Connection = _connection };
        public SqliteTransaction Transaction { get; private set; }

        public bool BeginTransaction()
        {
            if (Transaction != null)
                return false;
            Transaction = _connection.BeginTransaction();
            return true;
        }

        public void EndTransaction(bool commit)
        {
            if (Transaction == null)
                return;
            if (commit)
                Transaction.Commit();
            else
                Transaction.Rollback();
            Transaction.Dispose();
            Transaction = null;
        }

        public SqliteCommand Command(string sql, IEnumerable<Parameter> parameters)
        {
            var cmd = _connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = Transaction;
            var seen = new Dictionary<string, Parameter>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in parameters ?? Enumerable.Empty<Parameter>())
                seen[p.Name] = p;
            foreach (var p in seen.Values)
                if (sql.Contains("@" + p.Name, StringComparison.OrdinalIgnoreCase))
                    cmd.Parameters.AddWithValue("@" + p.Name, ToDb(p.Value));
            return cmd;
        }

        public static object ToDb(object value)
        {
            return value switch
            {
                null => DBNull.Value,
                Enum e => Convert.ToInt64(e),
                bool b => b ? 1 : 0,
                _ => value
            };
        }

        public Task<DataTable> GetTableAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters)
        {
            return Task.FromResult(Table(sql, parameters));
        }

        public DataTable Table(string sql, IEnumerable<Parameter> parameters)
        {
            using var cmd = Command(sql, parameters);
            using var reader = cmd.ExecuteReader();
            var table = new DataTable();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                var name = reader.GetName(i);
                while (table.Columns.Contains(name))
                    name += "_";
                table.Columns.Add(name, typeof(object));
            }
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                table.Rows.Add(values);
            }
            return table;
        }

        public Task<int> ExecuteAsync(ConnectionInfo connection, string sql, InstructionType type, List<Parameter> parameters = null)
        {
            return Task.FromResult(Execute(sql, parameters));
        }

        public int Execute(string sql, IEnumerable<Parameter> parameters)
        {
            using var cmd = Command(sql, parameters);
            return cmd.ExecuteNonQuery();
        }

        public long LastInsertId()
        {
            using var cmd = Command("SELECT last_insert_rowid()", null);
            return Convert.ToInt64(cmd.ExecuteScalar());
        }

        public List<string> ColumnNames(string table)
        {
            return Table($"SELECT name FROM pragma_table_info('{table}')", null).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }
    }
}

namespace Unibase.Data.Enums
{
    public enum InstructionType
    {
        Query,
        Sql,
        SQL,
        TQuery,
        Select
    }

    public enum SortOrder
    {
        Asc
    }
}

namespace Unibase.Data.Expressions
{
    using Unibase.Data.Sql;

    public enum ExpOp
    {
        EQ,
        LIKE
    }

    /// <summary>A SQL condition with the parameters it names.</summary>
    public partial class Exp
    {
        public Exp(string sql, List<Parameter> parameters)
        {
            Sql = sql;
            Parameters = parameters;
        }

        public Exp(string column, object value) : this(EqSql(column, value, out var p), p)
        {
        }

        public string Sql { get; }
        public List<Parameter> Parameters { get; }
        public bool IsEmpty => string.IsNullOrEmpty(Sql);

        public static Exp Empty => new Exp("", new List<Parameter>());

        public static string ParamName(string column) => new string(column.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

        private static string EqSql(string column, object value, out List<Parameter> parameters)
        {
            parameters = new List<Parameter>();
            if (value == null)
                return column + " IS NULL";
            parameters.Add(new Parameter(ParamName(column), value));
            return column + " = @" + ParamName(column);
        }

        public static Exp Eq(string column, object value) => new Exp(column, value);

        public static Exp EqColumns(string left, string right) => new Exp(left + " = " + right, new List<Parameter>());

        public static Exp Like(string column, string term) =>
            new Exp(column + " LIKE @" + ParamName(column), new List<Parameter> { new Parameter(ParamName(column), "%" + term + "%") });

        public static Exp In<T>(string column, IEnumerable<T> values)
        {
            var parameters = values.Select((v, i) => new Parameter(ParamName(column) + i, v)).ToList();
            if (parameters.Count == 0)
                return new Exp("1 = 0", parameters);
            return new Exp(column + " IN (" + string.Join(", ", parameters.Select(p => "@" + p.Name)) + ")", parameters);
        }

        public Exp And(string column, object value) => this & Eq(column, value);

        public static Exp operator &(Exp left, Exp right)
        {
            if (left == null || left.IsEmpty)
                return right;
            if (right == null || right.IsEmpty)
                return left;
            return new Exp("(" + left.Sql + ") AND (" + right.Sql + ")", left.Parameters.Concat(right.Parameters).ToList());
        }
    }
}

namespace Unibase.Data.Sorting
{
    public partial class Sort
    {
        public Sort(string column, SortOrder order = SortOrder.Asc)
        {
            Column = column;
        }

        public string Column { get; }

        public override string ToString() => Column + " ASC";
    }

    public partial class SortList : List<Sort>
    {
        public override string ToString() => Count == 0 ? "" : " ORDER BY " + string.Join(", ", this);
    }
}

namespace Unibase.Data.Sql
{
    public partial class Parameter
    {
        public Parameter(string name, object value)
        {
            Name = name.TrimStart('@');
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Builds a parameterised SELECT.</summary>
    public partial class Select
    {
        private string _from;
        private readonly List<string> _columns = new List<string>();
        private readonly List<string> _joins = new List<string>();
        private Exp _where = Exp.Empty;
        private readonly List<Parameter> _joinParameters = new List<Parameter>();

        public Select()
        {
        }

        public Select(string table)
        {
            _from = table;
        }

        public List<Parameter> Parameters => _joinParameters.Concat(_where.Parameters).ToList();

        public Select Columns(params string[] columns)
        {
            _columns.AddRange(columns);
            return this;
        }

        public Select AllColumns() => Columns("*");

        public Select From(string table)
        {
            _from = table;
            return this;
        }

        public Select FromQuery(string sql) => From("(" + sql + ") AS q");

        public Select InnerJoin(string table, Exp on) => Join("INNER JOIN", table, on);

        public Select LeftOuterJoin(string table, Exp on) => Join("LEFT OUTER JOIN", table, on);

        private Select Join(string kind, string table, Exp on)
        {
            _joins.Add(kind + " " + table + " ON " + on.Sql);
            _joinParameters.AddRange(on.Parameters);
            return this;
        }

        public Select Where(Exp exp)
        {
            _where &= exp;
            return this;
        }

        public Select Where(string column, object value) => Where(Exp.Eq(column, value));

        public override string ToString()
        {
            var sql = "SELECT " + (_columns.Count == 0 ? "*" : string.Join(", ", _columns)) + " FROM " + _from;
            if (_joins.Count > 0)
                sql += " " + string.Join(" ", _joins);
            if (!_where.IsEmpty)
                sql += " WHERE " + _where.Sql;
            return sql;
        }
    }

    /// <summary>Builds a parameterised UPDATE.</summary>
    public partial class Update
    {
        private readonly string _table;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private Exp _where = Exp.Empty;

        public Update(string table)
        {
            _table = table;
        }

        public Update Values(IDictionary<string, object> values)
        {
            foreach (var v in values)
                _values[v.Key] = v.Value;
            return this;
        }

        public Update Value(string column, object value)
        {
            _values[column] = value;
            return this;
        }

        public Update Where(Exp exp)
        {
            _where &= exp;
            return this;
        }

        public List<Parameter> Parameters => _values.Select(v => new Parameter("set_" + Exp.ParamName(v.Key), v.Value)).Concat(_where.Parameters).ToList();

        public override string ToString()
        {
            var sql = "UPDATE " + _table + " SET " + string.Join(", ", _values.Keys.Select(k => k + " = @set_" + Exp.ParamName(k)));
            if (!_where.IsEmpty)
                sql += " WHERE " + _where.Sql;
            return sql;
        }
    }
}
