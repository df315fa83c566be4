// Stand-in for the Unibase/Galmelio host: the object API's requests and objects. Nothing calls this API: it is here so that
// CreatePayment in src/Managers/CALBETRAPaymentManager.CreatePayment.cs, which nothing calls, compiles.
using Unibase.Platform.Data;
using Galmelio.Transact.Accounting.Requests;

namespace Unibase.Platform.Objects.Data
{
    public partial class SelectRequest
    {
        public object Filter { get; set; }
        public List<SelectColumn> Columns { get; set; }
        public int Take { get; set; }
        public int Skip { get; set; }
        public bool IncludeProperties { get; set; }
        public bool IncludeStates { get; set; }
        public Sortings Sort { get; set; }
        public string EntityId { get; set; }
    }

    public static partial class ValueType
    {
        public const string Amount = "Amount";
        public const string Quantity = "Quantity";
    }

    public partial class ObjectRequest<T> : ActionRequest
    {
    }

    public partial class ObjectRef
    {
        public string _Id { get; set; }

        public static implicit operator ObjectRef(string id) => throw new NotSupportedException();

        public static explicit operator string(ObjectRef reference) => throw new NotSupportedException();
    }

    public partial class LocalizedStrings
    {
        public string this[string name] => throw new NotSupportedException();
    }

    public partial class SqlReader
    {
        public IEnumerable<T> ExecuteReader<T>(string sql, params (string Name, object Value)[] parameters) => throw new NotSupportedException();
    }

    public partial class CurrencyAmount
    {
        public decimal BaseCurrAmount { get; set; }
        public string BaseCurrCode { get; set; }
        public decimal TransCurrAmount { get; set; }
        public string TransCurrCode { get; set; }

        public static implicit operator decimal(CurrencyAmount amount) => throw new NotSupportedException();

        public static implicit operator CurrencyAmount(decimal amount) => throw new NotSupportedException();
    }

    public partial class DocKeyObject
    {
        public ObjectRef DocNo { get; set; }
    }

    public partial class FormDocKey
    {
        public FormDocDate DocDate { get; set; }
        public FormDocNo DocNo { get; set; }
    }

    public partial class FormDocDate
    {
        public DateTime DocDate { get; set; }
    }

    public partial class FormDocNo
    {
        public string DocNo { get; set; }
    }

    public partial class FormObjectRequest
    {
        public string MerchantId { get; set; }
        public string userId { get; set; }
        public string FormId { get; set; }
        public FormObject Form { get; set; }
        public Dictionary<string, string> AdditionalHeaders { get; set; }
    }

    public partial class AppObject
    {
        public string Id { get; set; }
    }

    public partial class FormObject
    {
        public string Id { get; set; }
    }

    public partial class SeriesObject
    {
        public string Id { get; set; }
    }

    public partial class InvoiceObject
    {
        public string _Id { get; set; }
        public string Id { get; set; }
        public long DueDate { get; set; }
        public Account Account { get; set; }
    }

    public partial class AllocationObject
    {
        public string _Id { get; set; }
        public decimal AmountDue { get; set; }
        public decimal AmountToPay { get; set; }
        public InvoiceObject Invoice { get; set; }
    }

    public partial class JournalEntryObject
    {
        public string _Id { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
    }

    public partial class QuantityObject
    {
        public decimal Quantity { get; set; }
    }

    public partial class JournalAllocObject
    {
        public string _Id { get; set; }
        public string Id { get; set; }
        public string ValueType { get; set; }
        public QuantityObject Quantity { get; set; }
        public JournalEntryObject JournalEntry { get; set; }
    }

    public partial class VoucherObject
    {
        public string Description { get; set; }
        public Account Account { get; set; }
        public long Date { get; set; }
        public string Reference { get; set; }
        public string Notes { get; set; }
        public VoucherType VoucherType { get; set; }
        public JournalRequest Debit { get; set; }
        public JournalRequest Credit { get; set; }
        public List<JournalRequest> Journals { get; set; }
        public DocKeyObject DocKey { get; set; }
        public List<JournalEntryObject> JournalEntries { get; set; }
    }

    public partial class PaymentTermObject
    {
        public string _Id { get; set; }
        public ObjectRef Payment { get; set; }
    }
}
