// Stand-in for the Unibase/Galmelio host: the object API's requests and the objects its managers answer.
using System.Data;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Galmelio.Transact.Accounting.Requests;

namespace Unibase.Platform.Objects.Data
{
    /// <summary>A select on objects: a filter object, the columns (nested for related objects), paging and sort.</summary>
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

    /// <summary>The kinds of a journal allocation's value, as the objects store them.</summary>
    public static partial class ValueType
    {
        public const string Amount = "Amount";
        public const string Quantity = "Quantity";
    }

    /// <summary>A copy of a request (same user, organisation and transaction) carrying its data.</summary>
    public partial class ObjectRequest<T> : ActionRequest
    {
        public new T Data
        {
            get => base.Data is T data ? data : default;
            set => base.Data = value;
        }
    }

    /// <summary>A reference to an object by its key; a key written as text converts to it.</summary>
    public partial class ObjectRef
    {
        public string _Id { get; set; }

        public static implicit operator ObjectRef(string id) => id == null ? null : new ObjectRef { _Id = id };

        public static explicit operator string(ObjectRef reference) => reference?._Id;
    }

    /// <summary>The request's texts by name; a name with no text for the user's language reads as itself.</summary>
    public partial class LocalizedStrings
    {
        public string this[string name] => name;
    }

    /// <summary>Plain SQL on the host's database, rows mapped to objects by column name, ignoring case.</summary>
    public partial class SqlReader
    {
        public IEnumerable<T> ExecuteReader<T>(string sql, params (string Name, object Value)[] parameters) where T : new()
        {
            var db = DependencyConfig.Resolve<SqliteDbContext>();
            var table = db.Table(sql, parameters.Select(p => new Parameter(p.Name, p.Value)));
            return table.Rows.Cast<DataRow>().Select(Repository.Map<T>).ToList();
        }
    }

    /// <summary>An amount in the base and the transaction currency; read as a number it is the transaction amount.</summary>
    public partial class CurrencyAmount
    {
        public decimal BaseCurrAmount { get; set; }
        public string BaseCurrCode { get; set; }
        public decimal TransCurrAmount { get; set; }
        public string TransCurrCode { get; set; }

        public static implicit operator decimal(CurrencyAmount amount) => amount?.TransCurrAmount ?? 0;

        public static implicit operator CurrencyAmount(decimal amount) => new CurrencyAmount { BaseCurrAmount = amount, TransCurrAmount = amount };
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

    /// <summary>What a request to create an object through one of its forms carries besides the object.</summary>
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
        public string Id { get; set; }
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
