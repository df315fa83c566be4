// Stand-in for the Unibase/Galmelio host: the object API's members on requests, responses and the platform managers.
using System.Globalization;
using Unibase.Dependency;
using Unibase.Platform.Objects.Data;
using ObjectSelectRequest = Unibase.Platform.Objects.Data.SelectRequest;

namespace Unibase.Platform.Data
{
    public partial class ActionRequest
    {
        public ObjectRef Org { get; set; }
        public ObjectRef User { get; set; }
        public SqlReader Sql { get; } = new SqlReader();
        public Dictionary<string, string> AdditionalHeaders { get; set; } = new Dictionary<string, string>();
        public LocalizedStrings LocalizerString { get; set; } = new LocalizedStrings();

        /// <summary>The manager (or other service) registered for T.</summary>
        public T Get<T>() => DependencyConfig.Resolve<T>();

        /// <summary>A request in this one's context (user, organisation, transaction, headers) carrying data.</summary>
        public ObjectRequest<T> Copy<T>(T data)
        {
            return new ObjectRequest<T>
            {
                Identity = Identity,
                Transaction = Transaction,
                DisableEventLog = DisableEventLog,
                RequestId = RequestId,
                SubmitTime = SubmitTime,
                Query = Query,
                Org = Org,
                User = User,
                AdditionalHeaders = AdditionalHeaders,
                LocalizerString = LocalizerString,
                Data = data
            };
        }
    }

    public partial class ActionResponse<T>
    {
        public string StatusText { get; set; }
        public ApiErrorCode? ErrorType { get; set; }
        public object AdditionalInfo { get; set; }
    }

    public partial class SelectColumn
    {
        public string Name { get; set; }
        public List<SelectColumn> Columns { get; set; }
    }

    /// <summary>Sort of an object select: field name to order.</summary>
    public partial class Sortings : Dictionary<string, Unibase.Platform.Forms.Managers.Order>
    {
    }

    public enum EntityTypes
    {
        Model,
        JournalAlloc,
        Voucher
    }

    public enum ApiErrorCode
    {
        DataValidationError,
        PaymentValidationFailed
    }

    /// <summary>Times as Unix timestamps in milliseconds (UTC).</summary>
    public static partial class TimeHelper
    {
        public static long ConvertToTimestamp(DateTime time) => new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeMilliseconds();

        /// <summary>The timestamp as a UTC date and time in round-trip ("o") format.</summary>
        public static string ConvertToString(long timestamp) =>
            DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime.ToString("o", CultureInfo.InvariantCulture);
    }

    public static partial class LogHelper
    {
        /// <summary>Writes the exception, with the object it concerns, to the host's error log (standard error).</summary>
        public static void LogException(Exception exception, string tag, string message, object orgId, object entityId, string entityType)
        {
            Console.Error.WriteLine($"[{tag}] {entityType} {entityId} (org {orgId}): {message ?? exception.Message}{Environment.NewLine}{exception}");
        }
    }
}

namespace Unibase.Platform.Forms.Managers
{
    using Unibase.Platform.Data;

    /// <summary>Sort order of an object select (here, not in Unibase.Platform.Data: files that name the class Order import that with the Orders namespaces).</summary>
    public enum Order
    {
        Descending
    }

    public partial interface IFormManager
    {
        Task<ActionResponse<List<FormObject>>> Select(ObjectRequest<ObjectSelectRequest> request) =>
            Task.FromResult(new ActionResponse<List<FormObject>>(new List<FormObject>()));
    }
}

namespace Unibase.Platform.Apps.Managers
{
    using Unibase.Platform.Data;

    public partial interface IAppManager
    {
        Task<ActionResponse<List<AppObject>>> Select(ObjectRequest<ObjectSelectRequest> request) =>
            Task.FromResult(new ActionResponse<List<AppObject>>(new List<AppObject>()));
    }
}

namespace Unibase.Platform.Series.Managers
{
    using Unibase.Platform.Data;

    public partial interface ISeriesManager
    {
        Task<ActionResponse<List<SeriesObject>>> SelectPaymentSeries(ObjectRequest<ObjectSelectRequest> request) =>
            Task.FromResult(new ActionResponse<List<SeriesObject>>(new List<SeriesObject>()));

        Task<ActionResponse<SeriesObject>> UpdatePaymentSeries(ObjectRequest<ObjectSelectRequest> request) =>
            Task.FromResult(new ActionResponse<SeriesObject>(new SeriesObject { Id = request.Data.EntityId }));

        Task<ActionResponse<List<SeriesObject>>> SelectVoucherSeries(ObjectRequest<ObjectSelectRequest> request) =>
            Task.FromResult(new ActionResponse<List<SeriesObject>>(new List<SeriesObject>()));

        Task<ActionResponse<SeriesObject>> UpdateVoucherSeries(ObjectRequest<ObjectSelectRequest> request) =>
            Task.FromResult(new ActionResponse<SeriesObject>(new SeriesObject { Id = request.Data.EntityId }));
    }
}
