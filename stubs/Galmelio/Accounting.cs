// Stand-in for the Galmelio Transact module: invoices, vouchers, ledgers, payment terms, payments and taxes on host tables.
using Newtonsoft.Json;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Accounting.Enums
{
    public enum JournalAllocType
    {
        DueAgainstInvoice = 2
    }

    public enum EntrySettleType
    {
        Payment = 1,
        PaymentAdjustment = 2
    }

    public enum JournalType
    {
        Receipt = 1
    }

    public enum TransactionType
    {
        Credit = 2
    }

    public enum AccountType
    {
        None = 0
    }
}

namespace Galmelio.Transact.Accounting.Infos
{
    public partial class Ledger
    {
        public long Id { get; set; }
        public long LedgerId { get; set; }
    }

    public partial class Journal
    {
        public long Id { get; set; }
        public decimal Amount { get; set; }
    }

    public partial class JournalAlloc
    {
        public long JournalAllocId { get; set; }
        public int AllocTypeId { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public long DrJournalId { get; set; }
        public long CrJournalId { get; set; }
        public decimal Amount { get; set; }
    }

    public partial class PaymentTerm
    {
        public long PaymentTermId { get; set; }
        public int DueDays { get; set; }
        public bool ApplyOnAmount { get; set; }
    }

    public partial class PaymentTermItem
    {
        public int DueTypeId { get; set; }
        public decimal LateFee { get; set; }
        public int LateTenure { get; set; }
        public bool EnableAging { get; set; }
    }
}

namespace Galmelio.Transact.Accounting.Requests
{
    using Galmelio.Transact.Accounting.Enums;

    public partial class JournalAlloc
    {
        public long JournalAllocId { get; set; }
        public long RefAllocId { get; set; }
        public object AllocType { get; set; }
        public int AllocTypeId { get; set; }
        public decimal Credit { get; set; }
        public decimal Discount { get; set; }
        public decimal TDSAmount { get; set; }
        public decimal Amount { get; set; }
        public long DrJournalId { get; set; }
        public long CrJournalId { get; set; }
        public string LanNo { get; set; }
        public string BorrowerContactCode { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsIntegrationData { get; set; }
    }

    public partial class JournalEntry
    {
        public long JournalEntryId { get; set; }
        public long LedgerId { get; set; }
        public long PaymentId { get; set; }
        public int PaymentModeId { get; set; }
        public string PortabilityPaymentModeName { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public string PortabilityRefDate { get; set; }
        public string ChequeNo { get; set; }
        public DateTime? ChequeDate { get; set; }
        public string PortabilityChequeDate { get; set; }
        public long BankId { get; set; }
        public string BankName { get; set; }
        public string BankBranch { get; set; }
        public long BranchId { get; set; }
        public decimal PaymentAmount { get; set; }
        public decimal? CurrPaymentAmount { get; set; }
        public decimal? AllocatedAmount { get; set; }
        public long DiscountAccountId { get; set; }
        public long PenalityAccountId { get; set; }
        public long TDSAccountId { get; set; }
        public JournalType JournalType { get; set; }
        public TransactionType TransactionType { get; set; }
        public AccountType AccountType { get; set; }
        public string LanNo { get; set; }
        public string BorrowerCode { get; set; }
        public string RefId { get; set; }
        public string TransactionId { get; set; }
        public bool IsIncomeExpense { get; set; }
        public bool IsIntegrationData { get; set; }
    }
}

namespace Galmelio.Transact.Accounting.Managers
{
    using Galmelio.Transact.Accounting.Infos;

    public partial interface ILedgerManager : IManager
    {
        Task<SelectResponse<Ledger>> GetLedgerByContactIdAsync(SelectRequest request, long contactId);
        Task<SelectResponse<Ledger>> Select(SelectRequest request);
    }

    public partial class LedgerManager : BaseManager, ILedgerManager
    {
        private static Select Ledgers() => new Select("galmeliotransact_ledgers").Columns("ledgerid AS id", "ledgerid", "ledgername AS name", "contactid");

        public Task<SelectResponse<Ledger>> GetLedgerByContactIdAsync(SelectRequest request, long contactId) => Task.FromResult(Single<Ledger>(Ledgers().Where("contactid", contactId)));

        public Task<SelectResponse<Ledger>> Select(SelectRequest request) =>
            Task.FromResult(Single<Ledger>(new Select().AllColumns().FromQuery(Ledgers().ToString()).Where(request.Filter())));
    }

    public partial interface IVoucherManager : IManager
    {
        Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsAsync(SelectRequest request, long journalId);
        Task<SelectResponse<Journal>> Select(SelectRequest request);
        Task<SelectResponse<List<JournalAlloc>>> SelectJournalAllocation(SelectRequest request);
    }

    /// <summary>Journal entries and their allocations; Select filters by the entries' and allocations' own names.</summary>
    public partial class VoucherManager : BaseManager, IVoucherManager
    {
        private const string Entries = "(SELECT journalentryid AS id, ledgerid, transactiontype, amount, lanno, entryalloctype, isdeleted, reftransactionid FROM galmeliotransact_journalentries)";

        public Task<SelectResponse<List<JournalAlloc>>> GetJournalAllocsAsync(SelectRequest request, long journalId) =>
            Task.FromResult(List<JournalAlloc>(new Select("galmeliotransact_journalallocs").Columns("journalallocid", "alloctypeid", "debit", "credit", "drjournalid", "crjournalid", "amount").Where("journalid", journalId)));

        public Task<SelectResponse<Journal>> Select(SelectRequest request) =>
            Task.FromResult(Single<Journal>(new Select().AllColumns().From(Entries + " AS q").Where(request.Filter())));

        public Task<SelectResponse<List<JournalAlloc>>> SelectJournalAllocation(SelectRequest request) =>
            Task.FromResult(List<JournalAlloc>(new Select().Columns("q.*")
                .From("(SELECT journalallocid AS id, drjournalid, crjournalid, amount, alloctypeid AS alloctype, lanno, isdeleted, entryalloctype, transactiontype FROM galmeliotransact_journalallocs) AS q")
                .LeftOuterJoin("(SELECT journalentryid, reftransactionid FROM galmeliotransact_journalentries) AS DrJournal", Exp.EqColumns("DrJournal.journalentryid", "q.drjournalid"))
                .LeftOuterJoin("(SELECT journalentryid, reftransactionid FROM galmeliotransact_journalentries) AS CrJournal", Exp.EqColumns("CrJournal.journalentryid", "q.crjournalid"))
                .Where(request.Filter())));
    }

    public partial interface IPaymentTermManager : IManager
    {
        Task<SelectResponse<PaymentTerm>> GetPaymentTermAsync(SelectRequest request, long paymentTermId);
        Task<SelectResponse<PaymentTerm>> GetPaymentTermByNameAsync(SelectRequest request, string name);
        Task<SelectResponse<PaymentTerm>> GetPaymentTermByOrgAsync(SelectRequest request, long organizationId, long lobId);
        Task<SelectResponse<PaymentTerm>> GetDefaultPaymentTermAsync(SelectRequest request);
        Task<SelectResponse<PaymentTermItem>> GetPaymentTermItemAsync(SelectRequest request, long paymentTermId, int days);
    }

    public partial class PaymentTermManager : BaseManager, IPaymentTermManager
    {
        private static Select Terms() => new Select("galmeliotransact_paymentterms")
            .Columns("galmeliotransact_paymentterms.paymenttermid", "duedays", "applyonamount");

        public Task<SelectResponse<PaymentTerm>> GetPaymentTermAsync(SelectRequest request, long paymentTermId) =>
            Task.FromResult(Single<PaymentTerm>(Terms().Where("galmeliotransact_paymentterms.paymenttermid", paymentTermId)));

        public Task<SelectResponse<PaymentTerm>> GetPaymentTermByNameAsync(SelectRequest request, string name) =>
            Task.FromResult(Single<PaymentTerm>(Terms().Where("paymenttermname", name)));

        public Task<SelectResponse<PaymentTerm>> GetPaymentTermByOrgAsync(SelectRequest request, long organizationId, long lobId) =>
            Task.FromResult(Single<PaymentTerm>(Terms()
                .InnerJoin("galmeliotransact_orgpaymentterms", Exp.EqColumns("galmeliotransact_orgpaymentterms.paymenttermid", "galmeliotransact_paymentterms.paymenttermid"))
                .Where("organizationid", organizationId).Where("lobid", lobId)));

        public Task<SelectResponse<PaymentTerm>> GetDefaultPaymentTermAsync(SelectRequest request) =>
            Task.FromResult(Single<PaymentTerm>(Terms().Where("isdefault", true)));

        /// <summary>The item of the term whose range of days holds the given days.</summary>
        public Task<SelectResponse<PaymentTermItem>> GetPaymentTermItemAsync(SelectRequest request, long paymentTermId, int days) =>
            Task.FromResult(Single<PaymentTermItem>(new Select("galmeliotransact_paymenttermitems").Columns("duetypeid", "latefee", "latetenure", "enableaging")
                .Where("paymenttermid", paymentTermId)
                .Where(new Exp("fromdays <= @days AND todays >= @days", new List<Parameter> { new Parameter("days", days) }))));
    }
}

namespace Galmelio.Transact.Invoices.Enums
{
    public enum InvoiceType
    {
        SalesInvoice = 1
    }

    public enum InvoiceMode
    {
        CreditInvoice = 2
    }
}

namespace Galmelio.Transact.Invoices.Requests
{
    public partial class AmountTax
    {
        public long AccountId { get; set; }
        public decimal AssessableAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public string Description { get; set; }
        public long TaxCodeId { get; set; }
        public string TaxCodeName { get; set; }
        public decimal Rate { get; set; }
    }

    public partial class InvoiceItem
    {
        public long InvoiceItemId { get; set; }
        public long ItemId { get; set; }
        public long OrderItemId { get; set; }
        public long DcItemId { get; set; }
        public string RowNo { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal RowTotal { get; set; }
        public decimal RowDiscount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal ItemAssessableAmount { get; set; }
        public long TaxGroupId { get; set; }
        public long AccountId { get; set; }
        public List<AmountTax> InvoiceItemTaxes { get; set; }
    }

    public partial class Invoice
    {
        public long InvoiceId { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public int InvoiceTypeId { get; set; }
        public string InvoiceTypeName { get; set; }
        public long DcId { get; set; }
        public long OrderId { get; set; }
        public string OrderNo { get; set; }
        public long OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public long OrgContactId { get; set; }
        public string OrgContactName { get; set; }
        public long SalesPersonId { get; set; }
        public long PaymentMethodId { get; set; }
        public long PaymentTermId { get; set; }
        public long LobId { get; set; }
        public long BranchId { get; set; }
        public long BillToAddressId { get; set; }
        public long ShipToAddressId { get; set; }
        public long BillFromAddressId { get; set; }
        public long ShipFromAddressId { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool AutoDc { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal AssessableAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public List<InvoiceItem> InvoiceItems { get; set; }
    }
}

namespace Galmelio.Transact.Invoices.Infos
{
    using Unibase.Platform.Data;

    /// <summary>An invoice: a journal of the host.</summary>
    public partial class Invoice : BaseInfo
    {
        public enum Property
        {
            InvoiceId
        }

        public long InvoiceId { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public long ContactId { get; set; }
        public long OrgContactId { get; set; }
        public long LobId { get; set; }
        public long PaymentTermId { get; set; }
        public string PaymentTermName { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal ClearanceAmount { get; set; }
        public decimal AssessableAmount { get; set; }

        public override Select GetQuery() => new Select("galmeliotransact_journals")
            .Columns("galmeliotransact_journals.journalid AS invoiceid", "journalno AS invoiceno", "journaldate AS invoicedate", "duedate", "contactid", "orgcontactid", "lobid",
                "galmeliotransact_journals.paymenttermid", "paymenttermname", "totalamount", "paidamount", "clearanceamount", "assessableamount")
            .LeftOuterJoin("galmeliotransact_paymentterms", Exp.EqColumns("galmeliotransact_paymentterms.paymenttermid", "galmeliotransact_journals.paymenttermid"));

        public Requests.Invoice ToRequest(SelectResponse<Invoice> response) => new Requests.Invoice
        {
            InvoiceId = InvoiceId,
            InvoiceNo = InvoiceNo,
            InvoiceDate = InvoiceDate,
            DueDate = DueDate,
            OrganizationId = ContactId,
            OrgContactId = OrgContactId,
            LobId = LobId,
            PaymentTermId = PaymentTermId,
            TotalAmount = TotalAmount,
            AssessableAmount = AssessableAmount
        };
    }

    public partial class InvoiceItem
    {
        public enum Property
        {
            RowNo
        }

        public long InvoiceItemId { get; set; }
    }
}

namespace Galmelio.Transact.Invoices.Managers
{
    using Galmelio.Transact.Accounting.Infos;
    using Galmelio.Transact.Invoices.Enums;
    using Galmelio.Transact.Invoices.Infos;

    public partial interface IInvoiceManager : IManager
    {
        Task<SelectResponse<Invoice>> GetInvoiceAsync(SelectRequest request, long invoiceId);
        Task<SelectResponse<Invoice>> GetInvoiceByInvoiceNoAsync(SelectRequest request, string invoiceNo);
        Task<SelectResponse<InvoiceItem>> GetInvoiceItemAsync(SelectRequest request, long invoiceId, long itemId);
        Task<SelectResponse<Ledger>> GetLedgerByTaxGroupAsync(SelectRequest request, InvoiceType invoiceType, InvoiceMode invoiceMode, long lobId, long taxGroupId);
    }

    public partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        private static Select Invoices() => new Select().AllColumns().FromQuery(new Invoice().GetQuery().ToString());

        public Task<SelectResponse<Invoice>> GetInvoiceAsync(SelectRequest request, long invoiceId) => Task.FromResult(Single<Invoice>(Invoices().Where("invoiceid", invoiceId)));

        public Task<SelectResponse<Invoice>> GetInvoiceByInvoiceNoAsync(SelectRequest request, string invoiceNo) => Task.FromResult(Single<Invoice>(Invoices().Where("invoiceno", invoiceNo)));

        /// <summary>The invoice's row of that item, narrowed by the request's filter (e.g. its row number).</summary>
        public Task<SelectResponse<InvoiceItem>> GetInvoiceItemAsync(SelectRequest request, long invoiceId, long itemId) =>
            Task.FromResult(Single<InvoiceItem>(new Select().AllColumns().FromQuery("SELECT invoiceitemid, journalid, itemid, rowno FROM galmeliotransact_invoiceitems")
                .Where("journalid", invoiceId).Where("itemid", itemId).Where(request.Filter())));

        public Task<SelectResponse<Ledger>> GetLedgerByTaxGroupAsync(SelectRequest request, InvoiceType invoiceType, InvoiceMode invoiceMode, long lobId, long taxGroupId) =>
            Task.FromResult(Single<Ledger>(new Select("galmeliotransact_ledgerdefinitions").Columns("ledgerid")
                .Where("invoicetypeid", invoiceType).Where("invoicemodeid", invoiceMode).Where("lobid", lobId).Where("taxgroupid", taxGroupId)));
    }
}

namespace Galmelio.Transact.Payments.Enums
{
    public enum PaymentType
    {
        Receipt = 1,
        Payment = 2
    }

    public enum PaymentMode
    {
        Cash = 1,
        Cheque = 2,
        Online = 3
    }
}

namespace Galmelio.Transact.Payments.Infos
{
    public partial class Payment
    {
        public long PaymentId { get; set; }
    }

    public partial class SeriesSetting
    {
        public long LedgerId { get; set; }
    }
}

namespace Galmelio.Transact.Payments.Requests
{
    public partial class Payment
    {
        public int PaymentTypeId { get; set; }
        public int PaymentModeId { get; set; }
        public List<long> InvoiceIds { get; set; } = new List<long>();
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public string BankRefNo { get; set; }
        public DateTime BankRefDate { get; set; }
        public long BankId { get; set; }
        public string BankBranch { get; set; }
        public long BranchId { get; set; }
        public decimal PaymentAmount { get; set; }
        public string RefId { get; set; }
        public string Remark { get; set; }
        public string ChequeRemarks { get; set; }
    }
}

namespace Galmelio.Transact.Payments.Managers
{
    using Galmelio.Transact.Payments.Infos;
    using Unibase.Platform.Series.Options;

    public partial interface IPaymentManager : IManager
    {
        Task<SelectResponse<string>> GetDefaultPaymentSeriesAsync(SelectRequest request, int paymentTypeId, int paymentModeId);
        Task<SelectResponse<SeriesSetting>> GetSeriesSettingAsync(SelectRequest request, SeriesType seriesType, short index);
        Task<ActionResponse> UpdatePaymentStageAsync(ActionRequest request, long invoiceId, bool isPaid);
    }

    public partial class PaymentManager : BaseManager, IPaymentManager
    {
        /// <summary>The default payment series of that type and mode, as the JSON of its settings.</summary>
        public Task<SelectResponse<string>> GetDefaultPaymentSeriesAsync(SelectRequest request, int paymentTypeId, int paymentModeId)
        {
            var series = Query<Voucher>(new Select("galmeliotransact_paymentseries").Columns("seriesid")
                .Where("paymenttypeid", paymentTypeId).Where("paymentmodeid", paymentModeId).Where("isdefault", true)).FirstOrDefault();
            return Task.FromResult(SelectResponse<string>.CreateSuccessResponse("Success", series == null ? null : JsonConvert.SerializeObject(series)));
        }

        public Task<SelectResponse<SeriesSetting>> GetSeriesSettingAsync(SelectRequest request, SeriesType seriesType, short index) =>
            Task.FromResult(Single<SeriesSetting>(new Select("unibase_seriessettings").Columns("ledgerid").Where("seriestype", seriesType).Where("settingindex", index)));

        /// <summary>An invoice's payment status: 3 paid, 2 partly paid.</summary>
        public Task<ActionResponse> UpdatePaymentStageAsync(ActionRequest request, long invoiceId, bool isPaid) =>
            _repository.ExecuteAsync(request, new Update("galmeliotransact_journals").Value("paymentstatusid", isPaid ? 3 : 2).Where(Exp.Eq("journalid", invoiceId)));
    }
}

namespace Galmelio.Transact.Taxes.Infos
{
    public partial class TaxGroup
    {
        public long TaxGroupId { get; set; }
    }

    public partial class Tax
    {
        public long TaxId { get; set; }
        public long TaxCodeId { get; set; }
        public string TaxCodeName { get; set; }
        public long LedgerId { get; set; }
        public bool IsBranchWiseLedger { get; set; }
    }

    public partial class BranchWiseLedger
    {
        public long LedgerId { get; set; }
    }
}

namespace Galmelio.Transact.Taxes.Managers
{
    using Galmelio.Transact.Taxes.Infos;

    public partial interface ITaxManager : IManager
    {
        Task<SelectResponse<TaxGroup>> GetTaxGroupByNameAsync(SelectRequest request, string name);
        Task<SelectResponse<List<Tax>>> GetTaxesAsync(SelectRequest request, long taxGroupId);
        Task<SelectResponse<BranchWiseLedger>> GetBranchWiseLedgerAsync(SelectRequest request, long taxId, long branchId);
    }

    public partial class TaxManager : BaseManager, ITaxManager
    {
        public Task<SelectResponse<TaxGroup>> GetTaxGroupByNameAsync(SelectRequest request, string name) =>
            Task.FromResult(Single<TaxGroup>(new Select("galmeliotransact_taxgroups").Columns("taxgroupid").Where("taxgroupname", name)));

        public Task<SelectResponse<List<Tax>>> GetTaxesAsync(SelectRequest request, long taxGroupId) =>
            Task.FromResult(List<Tax>(new Select("galmeliotransact_taxes").Columns("taxid", "taxcodeid", "taxcodename", "ledgerid", "isbranchwiseledger").Where("taxgroupid", taxGroupId)));

        public Task<SelectResponse<BranchWiseLedger>> GetBranchWiseLedgerAsync(SelectRequest request, long taxId, long branchId) =>
            Task.FromResult(Single<BranchWiseLedger>(new Select("galmeliotransact_branchwiseledgers").Columns("ledgerid").Where("taxid", taxId).Where("branchid", branchId)));
    }
}

namespace Galmelio.Transact.PriceLists.Managers
{
    public partial interface IPriceListManager : IManager
    {
    }

    public partial class PriceListManager : BaseManager, IPriceListManager
    {
    }
}
