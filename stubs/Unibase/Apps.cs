// Stand-in for the Unibase host: apps, stages, forms, series, reports, integrations, tasks and logs on host tables.
using System.Data;
using System.Reflection;
using Newtonsoft.Json;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Unibase.Platform.Apps.Infos
{
    public partial class InstalledApp
    {
        public long InstalledAppId { get; set; }
        public string TableName { get; set; }
    }

    public partial class Stage
    {
        public long StageId { get; set; }
        public string StageName { get; set; }
    }
}

namespace Unibase.Platform.Apps.Requests
{
    public partial class ChangeStage
    {
        public string VersionGuid { get; set; }
        public long StageId { get; set; }
        public long OldStageId { get; set; }
        public long InstalledAppId { get; set; }
    }
}

namespace Unibase.Platform.Apps.Managers
{
    using Unibase.Platform.Apps.Infos;
    using Unibase.Platform.Apps.Requests;

    public partial interface IAppManager : IManager
    {
        Task<SelectResponse<InstalledApp>> GetInstalledAppAsync(SelectRequest request, string appName);
    }

    public partial class AppManager : BaseManager, IAppManager
    {
        public static SelectResponse<InstalledApp> App(string column, object value) =>
            Single<InstalledApp>(new Select("unibase_installedapps").Columns("installedappid", "tablename").Where(column, value));

        public Task<SelectResponse<InstalledApp>> GetInstalledAppAsync(SelectRequest request, string appName) => Task.FromResult(App("appname", appName));
    }

    public partial interface IStageManager : IManager
    {
        Task<SelectResponse<List<Stage>>> GetStagesAsync(SelectRequest request, long installedAppId);
        Task<SelectResponse<Stage>> GetFirstStageAsync(SelectRequest request, long installedAppId, int statusId);
        Task<ActionResponse> ChangeStageAsync(ActionRequest request, ChangeStage changeStage);
    }

    /// <summary>Stages of an installed app; a record moves stage in the app's own table.</summary>
    public partial class StageManager : BaseManager, IStageManager
    {
        private static Select Stages(long installedAppId) => new Select("unibase_stages")
            .Columns("unibase_stages.stageid", "unibase_stages.stagename")
            .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
            .Where("unibase_stages.installedappid", installedAppId);

        public Task<SelectResponse<List<Stage>>> GetStagesAsync(SelectRequest request, long installedAppId) =>
            Task.FromResult(List<Stage>(Stages(installedAppId)));

        public Task<SelectResponse<Stage>> GetFirstStageAsync(SelectRequest request, long installedAppId, int statusId)
        {
            var select = Stages(installedAppId).Where("unibase_stagestatus.refstatusid", statusId);
            var rows = Db.Table(select + " ORDER BY unibase_stages.stageindex LIMIT 1", select.Parameters).Rows.Cast<DataRow>().Select(Repository.Map<Stage>);
            return Task.FromResult(SelectResponse<Stage>.CreateSuccessResponse("Success", rows.FirstOrDefault()));
        }

        public Task<ActionResponse> ChangeStageAsync(ActionRequest request, ChangeStage changeStage)
        {
            var app = AppManager.App("installedappid", changeStage.InstalledAppId).Result;
            if (app == null)
                return Task.FromResult(ActionResponse.CreateErrorResponse("1", "Installed app not found"));
            var update = new Update(app.TableName)
                .Value("stageid", changeStage.StageId)
                .Where(Exp.Eq("versionguid", changeStage.VersionGuid) & Exp.Eq("stageid", changeStage.OldStageId));
            return _repository.ExecuteAsync(request, update);
        }
    }
}

namespace Unibase.Platform.Forms.Infos
{
    public partial class Form
    {
        public long FormId { get; set; }
        public string Name { get; set; }
        public string DBTableName { get; set; }
    }
}

namespace Unibase.Platform.Forms.Managers
{
    using Unibase.Platform.Forms.Infos;

    public partial interface IFormManager : IManager
    {
        Task<SelectResponse<Form>> GetFormAsync(SelectRequest request, string formName);
        Task<ActionResponse<long>> SaveDynFormAsync(ActionRequest request, long formId, object values);
    }

    /// <summary>Forms are rows of the host table Forms naming their table; a saved form is a new row of that table.</summary>
    public partial class FormManager : BaseManager, IFormManager
    {
        private static Select Forms() => new Select("Forms").Columns("FormId", "Name", "DBTableName");

        public Task<SelectResponse<Form>> GetFormAsync(SelectRequest request, string formName) =>
            Task.FromResult(Single<Form>(Forms().Where("Name", formName)));

        public async Task<ActionResponse<long>> SaveDynFormAsync(ActionRequest request, long formId, object values)
        {
            var form = Single<Form>(Forms().Where("FormId", formId)).Result;
            if (form == null)
                return ActionResponse<long>.CreateErrorResponse("1", "Form not found");
            var columns = Db.Table($"SELECT name, pk FROM pragma_table_info('{form.DBTableName}')", null).Rows.Cast<DataRow>()
                .Where(r => Convert.ToInt64(r["pk"]) == 0).Select(r => r["name"].ToString()).ToList();
            var entity = ((IDictionary<string, object>)values)
                .Where(v => columns.Contains(v.Key, StringComparer.OrdinalIgnoreCase))
                .ToDictionary(v => v.Key, v => v.Value);
            entity["__IsNewEntity"] = true;
            var options = new EntityOptions { IsNewEntity = true, TableName = form.DBTableName };
            var saved = await _repository.SaveAsync(request, options, entity);
            if (saved.Status != ResponseStatus.Success)
                return ActionResponse<long>.CreateErrorResponse("1", saved.Message);
            return ActionResponse<long>.CreateSuccessResponse("Saved", Convert.ToInt64(saved.Result["_Id"]));
        }
    }
}

namespace Unibase.Platform.Series.Infos
{
    public partial class Series
    {
        public long SeriesId { get; set; }
    }
}

namespace Unibase.Platform.Series.Managers
{
    using Unibase.Platform.Series.Infos;

    public partial interface ISeriesManager : IManager
    {
        Task<SelectResponse<Series>> GetActiveSeriesAsync(SelectRequest request, long installedAppId);
    }

    public partial class SeriesManager : BaseManager, ISeriesManager
    {
        public Task<SelectResponse<Series>> GetActiveSeriesAsync(SelectRequest request, long installedAppId) =>
            Task.FromResult(Single<Series>(new Select("unibase_series").Columns("seriesid").Where("installedappid", installedAppId).Where("isactive", true)));
    }
}

namespace Unibase.Platform.Series.Options
{
    public partial class Voucher
    {
        public long SeriesId { get; set; }
    }

    public enum SeriesType
    {
        Payment = 2
    }
}

namespace Unibase.Platform.Analytics.Infos
{
    public partial class Report
    {
        public long ReportId { get; set; }
        public string ReportSql { get; set; }
    }
}

namespace Unibase.Platform.Analytics.Requests
{
    using Unibase.Data.Expressions;

    public partial class HiddenParameters
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public ExpOp ExpOp { get; set; }
    }

    public partial class ReportViewer
    {
        public long ReportId { get; set; }
        public List<HiddenParameters> InputParameters { get; set; }
        public bool IsJson { get; set; }
        public bool IsStaticReport { get; set; }
    }
}

namespace Unibase.Platform.Analytics.Managers
{
    using Unibase.Platform.Analytics.Infos;
    using Unibase.Platform.Analytics.Requests;

    public partial interface IReportManager : IManager
    {
        Task<SelectResponse<Report>> GetReportAsync(SelectRequest request, string reportName);
        Task<ActionResponse<string>> GetReportAsync(ActionRequest request, ReportViewer viewer);
    }

    /// <summary>A report is SQL kept in a host table; the viewer filters its rows by the hidden parameters.</summary>
    public partial class ReportManager : BaseManager, IReportManager
    {
        private static Select Reports() => new Select("unibase_reports").Columns("reportid", "reportsql");

        public Task<SelectResponse<Report>> GetReportAsync(SelectRequest request, string reportName) =>
            Task.FromResult(Single<Report>(Reports().Where("reportname", reportName)));

        public Task<ActionResponse<string>> GetReportAsync(ActionRequest request, ReportViewer viewer)
        {
            var report = Single<Report>(Reports().Where("reportid", viewer.ReportId)).Result;
            if (report == null)
                return Task.FromResult(ActionResponse<string>.CreateErrorResponse("1", "Report not found"));
            var filter = Exp.Empty;
            foreach (var p in viewer.InputParameters ?? new List<HiddenParameters>())
                filter &= p.ExpOp == ExpOp.LIKE ? Exp.Like(p.Key, p.Value) : Exp.Eq(p.Key, p.Value);
            var rows = Db.Table(new Select().AllColumns().FromQuery(report.ReportSql).Where(filter).ToString(), filter.Parameters);
            return Task.FromResult(ActionResponse<string>.CreateSuccessResponse("Success", JsonConvert.SerializeObject(rows)));
        }
    }
}

namespace Unibase.Platform.Integrations.Requests
{
    using System.Dynamic;

    public partial class ExecuteService
    {
        public ExpandoObject PayLoad { get; set; }
    }
}

namespace Unibase.Platform.Integrations.Managers
{
    using Unibase.Platform.Integrations.Requests;

    public partial interface IIntegratorManager : IManager
    {
        Task<ActionResponse> ExecuteRequestByServiceCodeAsync(ActionRequest request, string serviceCode, ExecuteService service);
    }

    /// <summary>Runs a service configured in the host table: the request it sends is recorded.</summary>
    public partial class IntegratorManager : BaseManager, IIntegratorManager
    {
        public Task<ActionResponse> ExecuteRequestByServiceCodeAsync(ActionRequest request, string serviceCode, ExecuteService service)
        {
            var configured = Db.Table(new Select("unibase_integrationservices").Columns("servicecode").Where("servicecode", serviceCode).ToString(), new[] { new Parameter("servicecode", serviceCode) });
            if (configured.Rows.Count == 0)
                return Task.FromResult(ActionResponse.CreateErrorResponse("1", "Service " + serviceCode + " is not configured"));
            var payload = JsonConvert.SerializeObject(service.PayLoad);
            Db.Execute("INSERT INTO unibase_integrationrequests (servicecode, payload, createddate) VALUES (@servicecode, @payload, @createddate)",
                new[] { new Parameter("servicecode", serviceCode), new Parameter("payload", payload), new Parameter("createddate", DateTime.UtcNow) });
            return Task.FromResult(ActionResponse.CreateSuccessResponse("Sent", payload));
        }
    }
}

namespace Unibase.Platform.Reminders.Managers
{
    public partial interface IReminderManager : IManager
    {
        Task<T> RunUnibaseTaskAsync<T>(ActionRequest request, string taskName, Func<Task<T>> task, bool isBackground, long installedAppId);
    }

    /// <summary>Runs a task of the platform; the stand-in runs it at once and records it.</summary>
    public partial class ReminderManager : BaseManager, IReminderManager
    {
        public async Task<T> RunUnibaseTaskAsync<T>(ActionRequest request, string taskName, Func<Task<T>> task, bool isBackground, long installedAppId)
        {
            Db.Execute("INSERT INTO unibase_tasks (taskname, installedappid, createddate) VALUES (@taskname, @installedappid, @createddate)",
                new[] { new Parameter("taskname", taskName), new Parameter("installedappid", installedAppId), new Parameter("createddate", DateTime.UtcNow) });
            return await task();
        }
    }
}

namespace Unibase.Core.Loggers.Enums
{
    public enum ApiType
    {
        Integration = 1
    }

    public enum LogSource
    {
        Tool = 1
    }
}

namespace Unibase.Platform.Portability.Enums
{
    public enum ImportStatus
    {
        Scheduled = 1
    }
}

namespace Unibase.Core.Loggers
{
    using Unibase.Core.Loggers.Enums;

    public partial class ApiLog
    {
        public int StatusCode { get; set; }
        public ApiType ApiTypeId { get; set; }
        public string ApiName { get; set; }
        public LogSource LogSourceId { get; set; }
        public bool IsNew { get; set; }
        public int TotalCount { get; set; }
        public string RefColumnName1 { get; set; }
        public string RefColumnValue1 { get; set; }
        public string Identity { get; set; }
    }

    /// <summary>Writes API logs to the host table and answers the new log's id.</summary>
    public partial class ApiLogger
    {
        public Task<string> LogErrorAsync(ApiLog log, long tenantId)
        {
            var db = DependencyConfig.Resolve<SqliteDbContext>();
            var values = typeof(ApiLog).GetProperties().Select(p => new Parameter(p.Name.ToLower(), p.GetValue(log))).Append(new Parameter("tenantid", tenantId)).ToList();
            db.Execute($"INSERT INTO unibase_apilogs ({string.Join(", ", values.Select(v => v.Name))}) VALUES ({string.Join(", ", values.Select(v => "@" + v.Name))})", values);
            return Task.FromResult(db.LastInsertId().ToString());
        }
    }
}

namespace Unibase.Platform.Logging
{
    public static partial class Logger
    {
        public static void LogError(string spanId, Exception exception, ActionRequest request, MethodBase method) =>
            Console.Error.WriteLine($"{spanId} {method?.DeclaringType?.Name}.{method?.Name}: {exception.Message}");
    }
}

namespace Unibase.Platform.Objects
{
    public static partial class DataContext
    {
        /// <summary>Where the host keeps its data: the database file.</summary>
        public static string Path => DependencyConfig.Resolve<SqliteDbContext>().Connection.Connection.DataSource;
    }
}
