// Stand-in for the Unibase/Galmelio host: the form API (forms as rows of Forms, records as rows of their tables).
using System.Data;
using System.Dynamic;
using System.Linq.Expressions;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Sdk;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>A form: a row of the host's Forms table naming its table; its key is that table's primary key.</summary>
    public partial class Form
    {
        private static SqliteDbContext Db => DependencyConfig.Resolve<SqliteDbContext>();

        /// <summary>The form whose FormId the query's first row holds, or null.</summary>
        public static Form Find(string sql)
        {
            var table = Db.Table(sql, null);
            return table.Rows.Count == 0 ? null : Find(Convert.ToInt64(table.Rows[0][0]));
        }

        public static Form Find(long formId)
        {
            var select = new Select("Forms").Columns("FormId", "Name", "DBTableName").Where("FormId", formId);
            var table = Db.Table(select.ToString(), select.Parameters);
            return table.Rows.Count == 0 ? null : Repository.Map<Form>(table.Rows[0]);
        }

        public string GetSelectColumns(ActionRequest action) => DBTableName + ".*";

        public Task<dynamic> GetRecord(string sql) => Task.FromResult<dynamic>(FormRecord.Read(sql).FirstOrDefault());

        public Task<List<dynamic>> GetRecords(string sql) => Task.FromResult(FormRecord.Read(sql).ToList<dynamic>());

        /// <summary>Inserts a record: the values' properties (or keys) are its columns, ignoring case. Answers the new key.</summary>
        public Task<long> CreateRecord(ActionRequest action, object values)
        {
            var entity = values as IDictionary<string, object> ?? values.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(values));
            return InsertRow(action, DBTableName, entity);
        }

        public Task<int> DeleteRecord(ActionRequest action, long id)
        {
            var key = Db.Table($"SELECT name FROM pragma_table_info('{DBTableName}') WHERE pk = 1", null).Rows[0][0];
            return Task.FromResult(Db.Execute($"DELETE FROM {DBTableName} WHERE {key} = @id", new[] { new Parameter("id", id) }));
        }

        /// <summary>Inserts a row through the host's repository (which fills the audit columns); answers its key.</summary>
        public static async Task<long> InsertRow(ActionRequest action, string table, IDictionary<string, object> values)
        {
            var options = new EntityOptions { IsNewEntity = true, IsIdentity = true, TableName = table };
            var saved = await DependencyConfig.Resolve<IRepository>().SaveAsync(action, options, values);
            if (saved.Status != ResponseStatus.Success)
                throw new InvalidOperationException($"Cannot insert into {table}: {saved.Message}");
            return Convert.ToInt64(saved.Result["_Id"]);
        }
    }

    /// <summary>A record: one row keyed by column name, ignoring case, read as record.column.</summary>
    public partial class FormRecord : Dictionary<string, object>, IDynamicMetaObjectProvider
    {
        public FormRecord() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public static List<FormRecord> Read(string sql, params Parameter[] parameters)
        {
            var table = DependencyConfig.Resolve<SqliteDbContext>().Table(sql, parameters);
            var records = new List<FormRecord>();
            foreach (DataRow row in table.Rows)
            {
                var record = new FormRecord();
                foreach (DataColumn column in table.Columns)
                    record[column.ColumnName] = row[column] == DBNull.Value ? null : row[column];
                records.Add(record);
            }
            return records;
        }

        public object Get(string name) =>
            TryGetValue(name, out var value) ? value : throw new KeyNotFoundException("The record has no column " + name);

        public DynamicMetaObject GetMetaObject(Expression parameter) => new Meta(parameter, this);

        private class Meta : DynamicMetaObject
        {
            public Meta(Expression expression, FormRecord value) : base(expression, BindingRestrictions.Empty, value)
            {
            }

            private Expression Self => Expression.Convert(Expression, typeof(FormRecord));

            private BindingRestrictions TypeRestriction => BindingRestrictions.GetTypeRestriction(Expression, typeof(FormRecord));

            public override DynamicMetaObject BindGetMember(GetMemberBinder binder) =>
                new DynamicMetaObject(Expression.Call(Self, nameof(Get), null, Expression.Constant(binder.Name)), TypeRestriction);
        }
    }
}

namespace Unibase.Platform.Data
{
    using Unibase.Platform.Forms.Infos;

    public partial class ActionRequest
    {
        public SdkStore SdkStore { get; } = new SdkStore();

        /// <summary>Runs the query (it selects a FormId) and gives that form, or null when no row.</summary>
        public Task<Form> GetForm(string sql) => Task.FromResult(Form.Find(sql));

        public Task<Form> GetForm(long formId) => Task.FromResult(Form.Find(formId));
    }
}
