/*
 * Describes an invoice and its item lines, and checks that the fields the rest of the flow relies
 * on are present. ValidateAsync applies its rules in a fixed order and stops at the first one that
 * fails. A failure answers an error with code "1" and a message naming the field. If every rule
 * passes, it answers success and passes this invoice as the response's payload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;

namespace CALBETRA.Providers.ActionProviders
{
    public class Invoice_SAP
    {
        public string InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string OrderNo { get; set; }
        public string CustomerCode { get; set; }
        public string PlantCode { get; set; }
        public string PayTerm { get; set; }
        public string DeliveryNumber { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal AssessableAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        public bool Cancelled { get; set; }
        public List<InvoiceItem_SAP> InvoiceItems { get; set; }

        public async Task<ActionResponse> ValidateAsync(ActionRequest request)
        {
            // Task.Delay(0) is already complete, so the whole check runs synchronously.
            await Task.Delay(0);
            if (string.IsNullOrEmpty(InvoiceNo))
                return ActionResponse.CreateErrorResponse("1", "InvoiceNo is Mandatory");
            // default here is DateTime.MinValue, the value a date keeps when it was never set.
            if (InvoiceDate == default)
                return ActionResponse.CreateErrorResponse("1", "InvoiceDate is Mandatory");
            // The literal text "null" counts as a missing order number, and one of the two fields
            // is enough. For example, OrderNo "null" with CustomerCode "C1" passes, but OrderNo
            // "null" with an empty CustomerCode fails.
            if ((string.IsNullOrEmpty(OrderNo) || OrderNo == "null") && string.IsNullOrEmpty(CustomerCode))
                return ActionResponse.CreateErrorResponse("1", "OrderNo or CustomerCode is Mandatory");
            if (string.IsNullOrEmpty(PlantCode))
                return ActionResponse.CreateErrorResponse("1", "PlantCode is Mandatory");
            if (InvoiceItems == null || InvoiceItems.Count == 0)
                return ActionResponse.CreateErrorResponse("1", "InvoiceItems is Mandatory");
            // Only MaterialCode is required of each line; quantities, prices and taxes are not
            // checked. A null entry in the list throws here instead of giving an error response.
            foreach (var item in InvoiceItems)
            {
                if (string.IsNullOrEmpty(item.MaterialCode))
                    return ActionResponse.CreateErrorResponse("1", "MaterialCode is Mandatory");
            }
            return ActionResponse.CreateSuccessResponse("Valid", this);
        }
    }

    public class InvoiceItem_SAP
    {
        public string MaterialCode { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal RowTotal { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal RowDiscount { get; set; }
        public decimal AssessableAmount { get; set; }
        public string LineitemNo { get; set; }
        public decimal CGST { get; set; }
        public decimal SGST { get; set; }
        public decimal IGST { get; set; }
        public decimal TaxRate { get; set; }
    }
}
