// Stand-in for the Unibase/Galmelio host: the object API's members on requests, responses and the platform managers.
// Nothing calls this API: it is here so that CreatePayment in src/Managers/CALBETRAPaymentManager.CreatePayment.cs, which nothing calls, compiles.
using Unibase.Platform.Objects.Data;
using ObjectSelectRequest = Unibase.Platform.Objects.Data.SelectRequest;

namespace Unibase.Platform.Data
{
    public partial class ActionRequest
    {
        public ObjectRef Org { get; set; }
        public ObjectRef User { get; set; }
        public SqlReader Sql { get; }
        public Dictionary<string, string> AdditionalHeaders { get; set; }
        public LocalizedStrings LocalizerString { get; set; }

        public T Get<T>() => throw new NotSupportedException();

        public ObjectRequest<T> Copy<T>(T data) => throw new NotSupportedException();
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

    public static partial class TimeHelper
    {
        public static long ConvertToTimestamp(DateTime time) => throw new NotSupportedException();

        public static string ConvertToString(long timestamp) => throw new NotSupportedException();
    }

    public static partial class LogHelper
    {
        public static void LogException(Exception exception, string tag, string message, object orgId, object entityId, string entityType) =>
            throw new NotSupportedException();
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
        Task<ActionResponse<List<FormObject>>> Select(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();
    }
}

namespace Unibase.Platform.Apps.Managers
{
    using Unibase.Platform.Data;

    public partial interface IAppManager
    {
        Task<ActionResponse<List<AppObject>>> Select(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();
    }
}

namespace Unibase.Platform.Series.Managers
{
    using Unibase.Platform.Data;

    public partial interface ISeriesManager
    {
        Task<ActionResponse<List<SeriesObject>>> SelectPaymentSeries(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();

        Task<ActionResponse<SeriesObject>> UpdatePaymentSeries(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();

        Task<ActionResponse<List<SeriesObject>>> SelectVoucherSeries(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();

        Task<ActionResponse<SeriesObject>> UpdateVoucherSeries(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();
    }
}
