// Stand-in for the Unibase/Galmelio host: the object API's payments, allocations, journals, vouchers and payment terms.
// Nothing calls this API: it is here so that CreatePayment in src/Managers/CALBETRAPaymentManager.CreatePayment.cs, which nothing calls, compiles.
using Unibase.Platform.Data;
using Unibase.Platform.Objects.Data;
using ObjectSelectRequest = Unibase.Platform.Objects.Data.SelectRequest;

namespace Galmelio.Transact.Payments.Requests
{
    public enum PaymentSourceType
    {
        Localonly
    }

    /// <summary>The side of a voucher's journal line (here, not in Accounting.Requests: that namespace is imported with Accounting.Enums, whose JournalType is another).</summary>
    public enum JournalType
    {
        Debit,
        Credit
    }

    public partial class Payment
    {
        public string _Id { get; set; }
        public string Number { get; set; }
        public long Date { get; set; }
        public long ValidTill { get; set; }
        public PaymentSourceType Source { get; set; }
        public PaymentSourceType PaymentSource { get; set; }
        public ObjectRef PaymentMode { get; set; }
        public string TransactionReference { get; set; }
        public ObjectRef DepositTo { get; set; }
        public CurrencyAmount Amount { get; set; }
        public CurrencyAmount AmountReceived { get; set; }
        public ObjectRef PaymentTerm { get; set; }
        public List<InlineAllocation> InlineInvoices { get; set; }
        public List<InlineAllocation> InlineAdvances { get; set; }
        public List<InlineAllocation> AllocationInline { get; set; }
    }

    public partial class PaymentRequest : FormObjectRequest
    {
        public Payment Payment { get; set; }
    }

    public partial class InlineAllocation
    {
        public InvoiceObject Invoice { get; set; }
        public AllocationObject Allocation { get; set; }
        public string TransactionReference { get; set; }
    }
}

namespace Galmelio.Transact.Payments.Infos
{
    public partial class Payment
    {
        public string Number { get; set; }
        public ObjectRef VoucherKey { get; set; }
        public DocKeyObject DocKey { get; set; }
    }
}

namespace Galmelio.Transact.Payments.Managers
{
    using Galmelio.Transact.Accounting.Requests;
    using Galmelio.Transact.Payments.Requests;
    using PaymentInfo = Galmelio.Transact.Payments.Infos.Payment;

    public static partial class PaymentOpHelper
    {
        public static string PaymentNumberInsertAutomatic(ActionRequest request, string key) => throw new NotSupportedException();
    }

    public partial interface IPaymentManager
    {
        Task<ActionResponse<PaymentInfo>> Create(ObjectRequest<PaymentRequest> request) => throw new NotSupportedException();

        Task<ActionResponse<List<JournalAllocObject>>> SelectJournalAlloc(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();

        Task<ActionResponse<List<VoucherObject>>> SelectVoucher(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();

        Task<ActionResponse<VoucherObject>> CreateVoucher(ObjectRequest<VoucherRequest> request) => throw new NotSupportedException();
    }
}

namespace Galmelio.Transact.Invoices.Managers
{
    public enum AllocationStatus
    {
        Pending
    }

    public partial interface IInvoiceManager
    {
        Task<ActionResponse<List<AllocationObject>>> SelectAllocation(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();
    }
}

namespace Galmelio.Transact.Accounting.Requests
{
    public enum VoucherType
    {
        PaymentAdvance
    }

    public partial class Account
    {
        public string _Id { get; set; }
        public string Id { get; set; }
        public string AccountName { get; set; }
        public ObjectRef PreferredCurrency { get; set; }
    }

    public partial class JournalRequest
    {
        public decimal ExchangeRate { get; set; }
        public bool SameCurrency { get; set; }

        public static JournalRequest MapToJournalRequestFromState(JournalEntryObject entry, JournalAllocObject allocation, Galmelio.Transact.Payments.Requests.JournalType type, string merchantId) =>
            throw new NotSupportedException();
    }

    public partial class VoucherRequest : FormObjectRequest
    {
        public FormDocKey DocKey { get; set; }
        public VoucherObject Voucher { get; set; }
    }

    public partial class PaymentTermRequest
    {
        public string EntityId { get; set; }
        public ObjectRef Payment { get; set; }
    }
}

namespace Galmelio.Transact.Accounting.Managers
{
    using Galmelio.Transact.Accounting.Requests;

    public partial interface IPaymentTermManager
    {
        Task<ActionResponse<List<PaymentTermObject>>> SelectPaymentTerm(ObjectRequest<ObjectSelectRequest> request) => throw new NotSupportedException();

        Task<ActionResponse<PaymentTermObject>> UpdatePaymentTerm(ObjectRequest<PaymentTermRequest> request) => throw new NotSupportedException();
    }
}
