/*
 * Reads payment line items, each tying a payment to an invoice with a term and an amount, and adds
 * the parent payment's status and the invoice's journal number. Column aliases rename the sprl ids
 * to the calbetra names that the properties use.
 */
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;

namespace CALBETRA.Infos
{
    public class PaymentItems : BaseInfo
    {

        #region Properties
        public enum Property
        {
            CalbetraPaymentItemId,
            CalbetraPaymentId,
            InvoiceId,
            InvoieDate,
            PaymentTerm,
            PaymentAmount,
            PaymentStatusId,
            InvoiceNo
        }
        public long CalbetraPaymentItemId { get; set; }
        public long CalbetraPaymentId { get; set; }
        public long InvoiceId { get; set; }
        public string PaymentTerm { get; set; }
        public decimal PaymentAmount { get; set; }
        public int PaymentStatusId { get; set; }
        public string InvoiceNo { get; set; }

        #endregion Properties

        #region Methods

        public string __TableName => "galmeliotransact_sprlpaymentitems";

        public SortList GetDefaultSort()
        {

            SortList sorts = new SortList();
            // The sort uses the output alias calbetrapaymentitemid rather than the underlying
            // sprlpaymentitemid column name.
            sorts.Add(new Sort("calbetrapaymentitemid"));
            return sorts;
        }

        public override Select GetQuery()
        {
            string[] columns = new string[]{
          "galmeliotransact_sprlpaymentitems.sprlpaymentitemid as calbetrapaymentitemid",
          "galmeliotransact_sprlpaymentitems.sprlpaymentid as calbetrapaymentid",
          "galmeliotransact_sprlpaymentitems.invoiceid",
          "galmeliotransact_sprlpaymentitems.paymentterm",
          "galmeliotransact_sprlpaymentitems.paymentamount",
          "galmeliotransact_sprlpayments.paymentstatusid",
          "galmeliotransact_journals.journalno as invoiceno"
          };
            // Both joins are left outer, so an item keeps its row, with a null paymentstatusid or
            // invoiceno, when its payment or journal is missing. invoiceid is matched against
            // journalid, so the invoice number is that journal's journalno.
            Select query = new Select("galmeliotransact_sprlpaymentitems")
                .Columns(columns)
                .LeftOuterJoin("galmeliotransact_sprlpayments", Exp.EqColumns("galmeliotransact_sprlpayments.sprlpaymentid", "galmeliotransact_sprlpaymentitems.sprlpaymentid")).LeftOuterJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_journals.journalid", "galmeliotransact_sprlpaymentitems.invoiceid"))
                    ;
            return query;
        }

        #endregion Methods
    }
}
