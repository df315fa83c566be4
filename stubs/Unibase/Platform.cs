// Stand-in for the Unibase host: requests, responses, repository and managers' base.
using System.Data;
using System.Dynamic;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Security.Principal;

namespace Unibase.Platform.Data
{
    public static class ResponseStatus
    {
        public const HttpStatusCode Success = HttpStatusCode.OK;
        public const HttpStatusCode Error = HttpStatusCode.ExpectationFailed;
        public const HttpStatusCode Failure = Error;
        public const HttpStatusCode Failed = Error;
        public const HttpStatusCode Fail = Error;
    }

    public enum ActionResponseType
    {
        Success,
        Warning,
        Error
    }

    public partial class ActionResponse
    {
        public HttpStatusCode Status { get; set; } = ResponseStatus.Success;
        public string Code { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }

        public static ActionResponse CreateSuccessResponse(string message, object result) =>
            new ActionResponse { Message = message, Result = result };

        public static ActionResponse CreateErrorResponse(string code, string message) =>
            new ActionResponse { Status = ResponseStatus.Error, Code = code, Message = message };
    }

    public partial class ActionResponse<T>
    {
        public ActionResponse()
        {
        }

        public ActionResponse(T result)
        {
            Result = result;
        }

        public HttpStatusCode Status { get; set; } = ResponseStatus.Success;
        public string Code { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
        public ActionResponseType ActionResponseType { get; set; }
        public List<string> Messages { get; set; }

        public static ActionResponse<T> CreateSuccessResponse(string message, T result) =>
            new ActionResponse<T> { Message = message, Result = result };

        public static ActionResponse<T> CreateErrorResponse(string code, string message, T result = default) =>
            new ActionResponse<T> { Status = ResponseStatus.Error, Code = code, Message = message, Result = result, ActionResponseType = ActionResponseType.Error };
    }

    public partial class SelectResponse
    {
        public HttpStatusCode Status { get; set; } = ResponseStatus.Success;
        public List<string> Messages { get; set; }
        public ActionResponseType ResponseType { get; set; }
    }

    public partial class SelectResponse<T>
    {
        public HttpStatusCode Status { get; set; } = ResponseStatus.Success;
        public string Code { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
        public T Data => Result;
        public long TotalRecords { get; set; }

        public static SelectResponse<T> CreateSuccessResponse(string message, T result = default, long totalRecords = 0) =>
            new SelectResponse<T> { Message = message, Result = result, TotalRecords = totalRecords };

        public static SelectResponse<T> CreateErrorResponse(string code, string message) =>
            new SelectResponse<T> { Status = ResponseStatus.Error, Code = code, Message = message };
    }

    /// <summary>A transaction begun on a request; only the request that started it ends it.</summary>
    public partial class RequestTransaction : IDisposable
    {
        public bool StartedLocal { get; set; }

        public void Dispose()
        {
            if (StartedLocal)
                DependencyConfig.Resolve<SqliteDbContext>().EndTransaction(false);
            StartedLocal = false;
        }
    }

    public partial class SelectRequest
    {
        private Exp _filter = Exp.Empty;

        public SelectRequest()
        {
        }

        public SelectRequest(RequestTransaction transaction)
        {
            Transaction = transaction;
        }

        public SelectRequest(string column, object value)
        {
            _filter = Exp.Eq(column, value);
        }

        public AppIdentity Identity { get; set; }
        public RequestTransaction Transaction { get; set; }
        public SortList Sort { get; set; }
        public int PageSize { get; set; }
        public string Properties { get; set; }
        public bool Build { get; set; } = true;

        public Exp Filters
        {
            get => _filter;
            set => _filter = value ?? Exp.Empty;
        }

        public Exp Filter() => _filter;

        public void Filter(Exp exp) => Filters = exp;

        public void SortBy(SortList sorts) => Sort = sorts;

        public static SelectRequest FromRequest(ActionRequest request) =>
            new SelectRequest(request.Transaction) { Identity = request.Identity };
    }

    public partial class ActionRequest
    {
        public AppIdentity Identity { get; set; }
        public RequestTransaction Transaction { get; set; }
        public bool DisableEventLog { get; set; }
        public string RequestId { get; set; } = Guid.NewGuid().ToString("N");
        public DateTime SubmitTime { get; set; } = DateTime.UtcNow;
        public IDictionary<string, object> Query { get; set; } = new Dictionary<string, object>();
        public object Data { get; set; }
        public IServiceProvider Services { get; } = new DependencyConfig.ServiceProvider();

        public static ActionRequest FromRequest(SelectRequest request) =>
            new ActionRequest { Identity = request.Identity, Transaction = request.Transaction };

        public Task<RequestTransaction> BeginTransactionAsync(string name = null)
        {
            var started = DependencyConfig.Resolve<SqliteDbContext>().BeginTransaction();
            var transaction = new RequestTransaction { StartedLocal = started };
            if (started)
                Transaction = transaction;
            return Task.FromResult(transaction);
        }

        public Task CommitTransactionAsync(string name = null) => EndTransactionAsync(true);

        public Task RollbackTransactionAsync(string name = null) => EndTransactionAsync(false);

        private Task EndTransactionAsync(bool commit)
        {
            DependencyConfig.Resolve<SqliteDbContext>().EndTransaction(commit);
            if (Transaction != null)
                Transaction.StartedLocal = false;
            Transaction = null;
            return Task.CompletedTask;
        }
    }

    public static class DataExtensions
    {
        public static string ToString(this object data, Formatting formatting) => JsonConvert.SerializeObject(data, formatting);

        public static T GetAs<T>(this object data, string key)
        {
            var value = ((IDictionary<string, object>)data)[key];
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }

    /// <summary>An array of a request's values: its ToString() is its JSON.</summary>
    public partial class JsonList : List<object>
    {
        public override string ToString() => System.Text.Json.JsonSerializer.Serialize<List<object>>(this);
    }

    public partial class EntityOptions
    {
        public long Id { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNewEntity { get; set; }
        public string TableName { get; set; }
        public string PkColumn { get; set; }
        public bool IsExcludeFromAudit { get; set; }
    }

    public partial class UserColumn
    {
        public string ColumnName { get; set; }
        public bool IsEmployee { get; set; }
    }

    public abstract partial class BaseInfo
    {
        public abstract Select GetQuery();

        public string C(Enum property) => property.ToString().ToLower();

        public List<UserColumn> GetDefautUserColumns() => new List<UserColumn>();
    }

    public partial interface IRepository
    {
        Task<ActionResponse> ExecuteAsync(ActionRequest request, Update update);
        Task<ActionResponse<Dictionary<string, object>>> SaveAsync(ActionRequest request, EntityOptions options, IDictionary<string, object> entity);
        Task<SelectResponse<List<T>>> GetListAsync<T>(SelectRequest request) where T : BaseInfo, new();
    }

    /// <summary>The host's repository over the SQLite context.</summary>
    public partial class Repository : IRepository
    {
        private static SqliteDbContext Db => DependencyConfig.Resolve<SqliteDbContext>();

        public Task<ActionResponse> ExecuteAsync(ActionRequest request, Update update)
        {
            try
            {
                var count = Db.Execute(update.ToString(), update.Parameters);
                return Task.FromResult(ActionResponse.CreateSuccessResponse(count + " row(s) updated", count));
            }
            catch (Exception ex)
            {
                return Task.FromResult(ActionResponse.CreateErrorResponse("1", ex.Message));
            }
        }

        public Task<ActionResponse<Dictionary<string, object>>> SaveAsync(ActionRequest request, EntityOptions options, IDictionary<string, object> entity)
        {
            try
            {
                var values = entity.Where(v => !v.Key.StartsWith("__")).ToDictionary(v => v.Key, v => v.Value, StringComparer.OrdinalIgnoreCase);
                var isNew = entity.TryGetValue("__IsNewEntity", out var flag) ? Convert.ToBoolean(flag) : options.IsNewEntity;
                var columns = Db.ColumnNames(options.TableName);
                var userId = request?.Identity?.UserId ?? 0;
                var audit = new Dictionary<string, object> { ["lastupdatedby"] = userId, ["lastupdateddate"] = DateTime.UtcNow };
                if (isNew)
                {
                    audit["createdby"] = userId;
                    audit["createddate"] = DateTime.UtcNow;
                    audit["versionguid"] = Guid.NewGuid().ToString();
                    audit["tenantid"] = request?.Identity?.TenantId ?? 0;
                }
                foreach (var a in audit)
                    if (!values.ContainsKey(a.Key) && columns.Contains(a.Key, StringComparer.OrdinalIgnoreCase))
                        values[a.Key] = a.Value;
                var parameters = values.Select(v => new Parameter("v_" + Exp.ParamName(v.Key), v.Value)).ToList();
                long id;
                if (isNew)
                {
                    Db.Execute($"INSERT INTO {options.TableName} ({string.Join(", ", values.Keys)}) VALUES ({string.Join(", ", parameters.Select(p => "@" + p.Name))})", parameters);
                    id = Db.LastInsertId();
                }
                else
                {
                    id = entity.TryGetValue("__Id", out var pk) ? Convert.ToInt64(pk) : options.Id;
                    parameters.Add(new Parameter("pk", id));
                    Db.Execute($"UPDATE {options.TableName} SET {string.Join(", ", values.Keys.Select(k => k + " = @v_" + Exp.ParamName(k)))} WHERE {options.PkColumn} = @pk", parameters);
                }
                values["_Id"] = id;
                return Task.FromResult(ActionResponse<Dictionary<string, object>>.CreateSuccessResponse("Saved", values));
            }
            catch (Exception ex)
            {
                return Task.FromResult(ActionResponse<Dictionary<string, object>>.CreateErrorResponse("1", ex.Message));
            }
        }

        public Task<SelectResponse<List<T>>> GetListAsync<T>(SelectRequest request) where T : BaseInfo, new()
        {
            var info = new T();
            var query = info.GetQuery();
            var filter = request.Filter();
            var sql = "SELECT * FROM (" + query + ") AS q" + (filter.IsEmpty ? "" : " WHERE " + filter.Sql);
            var sort = request.Sort ?? typeof(T).GetMethod("GetDefaultSort")?.Invoke(info, null) as SortList;
            sql += sort?.ToString() ?? "";
            var table = Db.Table(sql, query.Parameters.Concat(filter.Parameters));
            var list = table.Rows.Cast<DataRow>().Select(Map<T>).ToList();
            return Task.FromResult(SelectResponse<List<T>>.CreateSuccessResponse("Success", list, list.Count));
        }

        /// <summary>Maps a row onto an object's properties by name, ignoring case.</summary>
        public static T Map<T>(DataRow row) where T : new()
        {
            var item = new T();
            foreach (var prop in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                var column = row.Table.Columns.Cast<DataColumn>().FirstOrDefault(c => string.Equals(c.ColumnName, prop.Name, StringComparison.OrdinalIgnoreCase));
                if (column == null || row[column] == DBNull.Value)
                    continue;
                prop.SetValue(item, ConvertTo(row[column], prop.PropertyType));
            }
            return item;
        }

        public static object ConvertTo(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(bool))
                return Convert.ToInt64(value) != 0;
            if (type == typeof(object))
                return value;
            var fromText = type.GetMethod("op_Implicit", new[] { typeof(string) });
            if (fromText != null && fromText.ReturnType == type)
                return fromText.Invoke(null, new object[] { Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) });
            return Convert.ChangeType(value, type);
        }
    }
}

namespace Unibase.Platform.Managers
{
    using Unibase.Platform.Data;

    public partial interface IManager
    {
    }

    /// <summary>The host's base of managers: SQL against the host's database.</summary>
    public partial class BaseManager
    {
        public static IRepository _repository => DependencyConfig.Resolve<IRepository>();

        protected static SqliteDbContext Db => DependencyConfig.Resolve<SqliteDbContext>();

        public ConnectionInfo GetConnectionAsync(ActionRequest request) => Db.Connection;

        public ConnectionInfo GetConnection(ActionRequest request) => Db.Connection;

        public Task<DataTable> GetDataTableAsync(SelectRequest request, Select select, List<Parameter> parameters = null) =>
            Task.FromResult(Db.Table(select.ToString(), select.Parameters.Concat(parameters ?? new List<Parameter>())));

        public Task<DataTable> GetDataTableAsync(SelectRequest request, string sql, List<Parameter> parameters = null) =>
            Task.FromResult(Db.Table(sql, parameters));

        public Task<SelectResponse<List<T>>> GetListAsync<T>(SelectRequest request) where T : BaseInfo, new() => _repository.GetListAsync<T>(request);

        public async Task<SelectResponse<T>> GetSingleAsync<T>(SelectRequest request) where T : BaseInfo, new()
        {
            var list = await _repository.GetListAsync<T>(request);
            return SelectResponse<T>.CreateSuccessResponse("Success", list.Result.FirstOrDefault(), list.Result.Count);
        }

        /// <summary>Runs a query and maps its rows to T (the stand-in managers' reads).</summary>
        protected static List<T> Query<T>(Select select) where T : new() =>
            Db.Table(select.ToString(), select.Parameters).Rows.Cast<DataRow>().Select(Repository.Map<T>).ToList();

        protected static SelectResponse<T> Single<T>(Select select) where T : new() =>
            SelectResponse<T>.CreateSuccessResponse("Success", Query<T>(select).FirstOrDefault());

        protected static SelectResponse<List<T>> List<T>(Select select) where T : new()
        {
            var list = Query<T>(select);
            return SelectResponse<List<T>>.CreateSuccessResponse("Success", list, list.Count);
        }
    }
}
