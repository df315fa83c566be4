/*
 * Turns an incoming integration payload into the field dictionary a form save uses for a sales
 * invoice, and passes any other request object through unchanged. ExecuteAsync converts the
 * request dictionary to JSON, reads it back as Invoice_SAP, and looks up the invoice number. It
 * rejects a duplicate, and it rejects a void of an invoice that does not exist. A void only sets
 * ids and flags. A new invoice builds an Invoice request from deliveries, organizations,
 * addresses, branches, payment terms, items, tax groups and ledgers, all resolved through
 * DependencyConfig managers. That request is then flattened into lowercase expando keys, adjusted
 * with journal fields, and returned in FormActionResponse.Obj, while a failed required lookup
 * returns an error response instead.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Providers;
using Galmelio.Transact;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Invoices.Requests;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Core.Helpers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using CALBETRA.Managers;

namespace CALBETRA.Providers.ActionProviders
{

    /// <summary>
    /// Form action provider whose identity properties are fixed constants and whose only behaviour
    /// is ExecuteAsync; it applies to the Actions.DcItemControl app key.
    /// </summary>
    public class SAP_InvoiceActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Assembly-qualified type name in the usual "Namespace.Type,Assembly" form, so the class
        /// can be located by name.
        /// </summary>
        public string ControllerClass => "CALBETRA.Providers.ActionProviders.SAP_InvoiceActionProvider,CALBETRA";

        public string FormActionName => "CALBETRA SAP Invoice";

        public string Description => "SAP_Invoice ActionProvider";

        /// <summary>
        /// The key comes from the shared resource list rather than being created here, so it stays
        /// equal to the registered value.
        /// </summary>
        public UniqueKey UniqueId { get => Galmelio.Providers.Resources.ActionProviders.SAP_Invoice; }

        public int ActionType => 1;

        /// <summary>
        /// A new one-element list is built on every read, so callers cannot change the applied apps
        /// by modifying it.
        /// </summary>
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey> { Actions.DcItemControl }; }

        /// <summary>
        /// PkValue is always the default primary key from providerObject. Every path that does not
        /// fail returns a success response whose Obj is either the built expando or the original
        /// request object.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            // Viewing the request object as a dictionary lets the code test for the integration
            // key and serialize it as plain key/value JSON.
            IDictionary<string, object> dictObj = obj;
            FormActionResponse res = new FormActionResponse();
            res.PkValue = defaultPKValue;
            // The key only has to be present; its value is never read.
            if (dictObj.ContainsKey("isintegration"))
            {
                // Event logging is turned off for this call. srequest is a select request derived
                // from the same request and is reused for almost every lookup below.
                request.DisableEventLog = true;
                var srequest = SelectRequest.FromRequest(request);
                // Round-tripping through JSON maps the loose dictionary keys onto typed
                // Invoice_SAP properties, including the nested InvoiceItems list.
                string invjson = JsonSerializer.Serialize(dictObj);
                var Invoice = Unibase.Core.Helpers.JsonHelper.DeserializeJson<Invoice_SAP>(invjson);
                IInvoiceManager InvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                // The result of this lookup decides whether the payload is rejected, voided or
                // created.
                var invinfo = await InvoiceManager.GetInvoiceByInvoiceNoAsync(srequest, Invoice.InvoiceNo);
                IDictionary<string, object> expando = new ExpandoObject();
                // An invoice that already exists and a payload that is not a cancellation means
                // the number is a duplicate, so resending the same invoice number returns an error
                // instead of a second invoice.
                if (invinfo.Result != null && Invoice.Cancelled == false)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Invoice is already generated  with InvoiceNo: " + Invoice.InvoiceNo);
                }

                // A cancellation needs an existing invoice. Its id goes into both journalid and
                // invoiceid, and an empty Invoice instance is passed as invoiceitem together with
                // the calculated and cancelled flags.
                if (Invoice.Cancelled)
                {
                    if (invinfo.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Invoice is not generated yet with InvoiceNo: " + Invoice.InvoiceNo + " to Void");
                    }
                    expando["journalid"] = invinfo.Result.InvoiceId;
                    expando["invoiceid"] = invinfo.Result.InvoiceId;
                    expando.Add("invoiceitem", new Galmelio.Transact.Invoices.Infos.Invoice());
                    expando.Add("iscalculatedrow", true);
                    expando.Add("iscancelled", Invoice.Cancelled);
                }
                else
                {
                    var InvItemList = Invoice.InvoiceItems;

                    // Payload validation runs before any manager is resolved; a Fail status
                    // returns its message with code "1".
                    var validateResult = await Invoice.ValidateAsync(request);
                    if (validateResult.Status == ResponseStatus.Fail)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", validateResult.Message);

                    

                    IOrderManager orderManager = DependencyConfig.Resolve<IOrderManager>();
                    IDcManager dcManager = DependencyConfig.Resolve<IDcManager>();
                    CALBETRA.Managers.IContactManager _calbetraContactManager = DependencyConfig.Resolve<CALBETRA.Managers.IContactManager>();
                    Galmelio.CRM.Contacts.Managers.IContactManager contactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
                    IAddressManager addrManager = DependencyConfig.Resolve<IAddressManager>();
                    IPaymentTermManager ptermManager = DependencyConfig.Resolve<IPaymentTermManager>();
                    ITaxManager taxManager = DependencyConfig.Resolve<ITaxManager>();
                    ICompanyManager companyManager = DependencyConfig.Resolve<ICompanyManager>();
                    IFormManager formManager = DependencyConfig.Resolve<IFormManager>();
                    // req is the target Invoice being assembled, while the local named Invoice
                    // holds the parsed payload; the two names differ only in type.
                    Invoice req = new Invoice();

                    req.InvoiceDate = Invoice.InvoiceDate;
                    req.InvoiceNo = Invoice.InvoiceNo;
                    // The invoice is marked tax-exclusive; the header tax total is added
                    // separately near the end.
                    req.IsTaxInclusive = false;

                    // If an invoice with this number is found, req is rebuilt from it through
                    // ToRequest, which replaces the date, number and flag set just above.
                    invinfo = await InvoiceManager.GetInvoiceByInvoiceNoAsync(srequest, Invoice.InvoiceNo);
                    if (invinfo.Result != null)
                    {
                        req = invinfo.Result.ToRequest(invinfo);
                    }
                    // dcinfo is only filled when OrderNo names a delivery; later steps use
                    // dcinfo.Result to tell the delivery path from the customer path.
                    var dcinfo = new SelectResponse<Dc>();

                    
                    // OrderNo is looked up as a delivery number, and the literal text "null"
                    // counts as absent. When both the delivery and its order resolve, the order
                    // supplies the salesperson, contact, payment method, organization, LobId and
                    // the sales invoice type.
                    if (!string.IsNullOrEmpty(Invoice.OrderNo) && Invoice.OrderNo != "null" && Invoice.OrderNo != null)
                    {
                        dcinfo = await dcManager.GetDcByDcNoAsync(srequest, Invoice.OrderNo);
                        if (dcinfo.Result != null)
                        {
                            req.DcId = dcinfo.Result.DcId;
                            var orderinfo = await orderManager.GetOrderAsync(srequest, dcinfo.Result.OrderId);
                            if (orderinfo.Result != null)
                            {
                                req.OrderId = orderinfo.Result.OrderId;
                                req.SalesPersonId = orderinfo.Result.SalesPersonId;
                                req.OrgContactId = orderinfo.Result.OrgContactId;
                                req.PaymentMethodId = orderinfo.Result.PaymentMethodId;
                                req.OrgContactId = orderinfo.Result.OrgContactId;
                                req.OrgContactName = orderinfo.Result.OrgContactName;
                                req.OrganizationId = orderinfo.Result.OrganizationId;
                                req.OrganizationName = orderinfo.Result.OrganizationName;
                                req.LobId = orderinfo.Result.LobId;
                                req.InvoiceTypeId = (int)InvoiceType.SalesInvoice;
                            }
                        }

                    }
                    else
                    {
                        // With no delivery reference, the payload's customer code is resolved to
                        // an organization id through the CALBETRA contact manager, and 0 means
                        // that no organization matched.
                        string SAPCin = Invoice.CustomerCode;

                       

                        long OrganizationId = await _calbetraContactManager.GetOrganizationBySAPCinAsync(srequest, SAPCin);
                        // The organization's default contact and name are copied only when its
                        // record loads; otherwise only the id is set.
                        if (OrganizationId != 0)
                        {
                            req.OrganizationId = OrganizationId;
                            var contactInfo = await contactManager.GetOrganizationAsync(srequest, OrganizationId);
                            if (contactInfo.Result != null)
                            {
                                req.OrgContactId = contactInfo.Result.DefaultOrgContactId;
                                req.OrganizationName = contactInfo.Result.OrganizationName;
                            }
                        }
                        else
                        {
                             
                            // The transaction is rolled back before the not-found error is
                            // returned.
                            await request.RollbackTransactionAsync(nameof(ExecuteAsync));
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "SAPCIN - " + SAPCin + " Not Found");

                        }





                        // This path has no order, so the order and payment method ids are 0, the
                        // calling user becomes the salesperson (the manager lookup after the item
                        // loop may replace it), and AutoDc is false.
                        req.OrderId = 0;
                        req.SalesPersonId = request.Identity.UserId;
                        req.PaymentMethodId = 0;
                        req.InvoiceTypeId = (int)InvoiceType.SalesInvoice;
                        req.AutoDc = false;
                    }

                    // The organization's first address is used as both the bill-to and the ship-to
                    // address. An organization with no addresses aborts with code "1".
                    var billtoinfo = await addrManager.GetAddressesByContactIdAsync(srequest, req.OrganizationId);
                    if (billtoinfo.Result.Count > 0)
                    {
                        req.BillToAddressId = billtoinfo.Result[0].ContactAddressId;
                        req.ShipToAddressId = billtoinfo.Result[0].ContactAddressId;
                    }
                    else
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Bill To Address Does Not Exist");

                    // The plant code is matched against branch short codes. The branch id becomes
                    // BillFromAddressId. Ship-from is the branch itself, except when BranchTypeId
                    // is 2, where the branch's DefaultWarehouseId is used instead. If no branch
                    // matches, both fields keep whatever req already held.
                    var billfrominfo = await companyManager.GetBranchByShortCodeAsync(srequest, Invoice.PlantCode);
                    if (billfrominfo.Result != null)
                    {
                        req.BillFromAddressId = billfrominfo.Result.BranchId;
                        var shipfrom = await companyManager.GetBranchAsync(srequest, req.BillFromAddressId);
                        if (shipfrom.Result.BranchTypeId != 2)
                        {
                            req.ShipFromAddressId = shipfrom.Result.BranchId;
                        }
                        else
                        {
                            req.ShipFromAddressId = shipfrom.Result.DefaultWarehouseId;
                        }


                    }

                    // The same short-code lookup is repeated to set BranchId, which the branchid
                    // identity setting and the branch-wise tax ledgers use later.
                    var branchinfo = await companyManager.GetBranchByShortCodeAsync(srequest, Invoice.PlantCode);
                    if (branchinfo.Result != null)
                        req.BranchId = branchinfo.Result.BranchId;

                    // An unknown payment term leaves PaymentTermId unchanged and does not fail.
                    var paymentterminfo = await ptermManager.GetPaymentTermByNameAsync(srequest, Invoice.PayTerm);
                    if (paymentterminfo.Result != null)
                        req.PaymentTermId = paymentterminfo.Result.PaymentTermId;

                    // The due date is the invoice date plus the term's DueDays, so a 30-day term
                    // gives the invoice date plus 30 days. With no term, the null converts to 0
                    // and the due date equals the invoice date.
                    req.DueDate = req.InvoiceDate.AddDays(Convert.ToDouble(paymentterminfo.Result?.DueDays));
                    List<InvoiceItem> InvoiceItemlist = new List<InvoiceItem>();
                    // A branchid setting is added only when none exists, so an existing branch
                    // context on the identity is left unchanged.
                    if (srequest.Identity.GetSetting("branchid") == null)
                    {
                        srequest.Identity.AddSetting("branchid", req.BranchId);
                    }




                  
                    // Each payload line becomes one InvoiceItem. The first line that fails returns
                    // an error, and every line built so far is discarded.
                    foreach (InvoiceItem_SAP item in InvItemList)
                    {
                        InvoiceItem itemreq = new InvoiceItem();
                        IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();

                        // Items are matched by SKU against MaterialCode. Each found item
                        // overwrites req.LobId, so the ledger lookup for a line uses that line's
                        // LobId, and the manager lookup after the loop uses the last line's.
                        var iteminfo = await itemManager.GetItemBySKUAsync(srequest, item.MaterialCode);
                        if (iteminfo.Result != null)
                        {
                            itemreq.ItemId = iteminfo.Result.ItemId;
                            req.LobId = iteminfo.Result.LobId;

                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Item With SKU " + item.MaterialCode + " Does Not Exist ");
                        }

                        // With a resolved delivery and AutoDc false, the line must match a
                        // delivery item, and its quantity may not exceed the first match's
                        // Out_DeliveredQty. For example, with 10 delivered, a payload quantity of
                        // 12 fails and 10 passes. If the lookup returns no list at all, the
                        // quantity and links stay unset.
                        if (dcinfo.Result != null && req.AutoDc == false)
                        {

                            var dcitem = await dcManager.GetDCItemsByItemAsync(srequest, dcinfo.Result.DcId, iteminfo.Result.ItemId);


                            if (dcitem.Result != null)
                            {
                                if (dcitem.Result.Count == 0)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Material Not Exist in " + Invoice.OrderNo);
                                }
                                decimal qty = dcitem.Result[0].Out_DeliveredQty;

                                if (qty < item.Quantity)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Quantity should not be greater than Dc quantity for " + item.MaterialCode);
                                }
                                itemreq.Quantity = item.Quantity;
                                itemreq.OrderItemId = dcitem.Result[0].OrderItemId;
                                itemreq.DcItemId = dcitem.Result[0].DcItemId;
                            }
                        }
                        else
                        {
                            // Otherwise the quantity is copied without a check and no order item
                            // is linked. If req carries a DcId, that delivery is read again and
                            // its first matching delivery item, if any, is linked.
                            itemreq.Quantity = item.Quantity;
                            itemreq.OrderItemId = 0;
                            if (req.DcId != 0)
                            {
                                dcinfo = await dcManager.GetDcAsync(srequest, req.DcId);
                                var dcitem = await dcManager.GetDCItemsByItemAsync(srequest, dcinfo.Result.DcId, iteminfo.Result.ItemId);
                               
                                if (dcitem.Result.Count != 0)
                                {
                                    itemreq.DcItemId = dcitem.Result[0].DcItemId;
                                }
                            }

                        }


                        // Line amounts are copied from the payload as given; nothing is recomputed
                        // from price and quantity.
                        itemreq.TotalAmount = item.TotalAmount;
                        itemreq.RowDiscount = item.RowDiscount;
                        itemreq.InvoiceItemId = 0;
                        itemreq.UnitPrice = item.UnitPrice;
                        itemreq.ItemAssessableAmount = item.AssessableAmount;
                        itemreq.RowTotal = item.RowTotal;
                        IPriceListManager pricelistmng = DependencyConfig.Resolve<IPriceListManager>();


                        // A separate select request, filtered on RowNo when the payload gives a
                        // line number, looks for an existing line of this invoice and item. A
                        // match reuses that line's id, and 0 marks the line as new.
                        var itemRequest = SelectRequest.FromRequest(request);
                        if (!string.IsNullOrEmpty(item.LineitemNo))
                            itemRequest.Filter(Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.RowNo.ToString(), item.LineitemNo));


                        var invitem = await InvoiceManager.GetInvoiceItemAsync(itemRequest, req.InvoiceId, iteminfo.Result.ItemId);
                        if (invitem.Result != null)
                            itemreq.InvoiceItemId = invitem.Result.InvoiceItemId;
                        else
                            itemreq.InvoiceItemId = 0;

                        itemreq.RowNo = item.LineitemNo;
                        var taxgroupnfo = new SelectResponse<TaxGroup>();

                        string taxgroupname = "";
                        // The tax group is found by name from the line's taxes. A positive IGST
                        // gives an IGST group, otherwise a positive CGST gives a GST group, and
                        // the rate is converted to an integer for the name. For example, IGST
                        // above 0 with TaxRate 18 on a sales invoice looks up "Output IGST 18%";
                        // other invoice types use "Input". A group that is not found, or a line
                        // with neither tax, returns an error.
                        if (item.IGST > 0 && item.TaxRate != 0)
                        {
                            taxgroupname = req.InvoiceTypeId == (int)InvoiceType.SalesInvoice ? "Output IGST " + Convert.ToInt32(item.TaxRate).ToString() + "%" : "Input IGST " + Convert.ToInt32(item.TaxRate).ToString() + "%";
                            taxgroupnfo = await taxManager.GetTaxGroupByNameAsync(srequest, taxgroupname);
                            if (taxgroupnfo.Result != null)
                                itemreq.TaxGroupId = taxgroupnfo.Result.TaxGroupId;
                            else if (taxgroupnfo.Result == null && Invoice.Cancelled == false)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Tax Group " + taxgroupname + " Not Found For SKU " + item.MaterialCode);
                            }
                        }
                        else if (item.CGST > 0 && Convert.ToInt32(item.TaxRate) != 0)
                        {
                            taxgroupname = req.InvoiceTypeId == (int)InvoiceType.SalesInvoice ? "Output GST " + Convert.ToInt32(item.TaxRate).ToString() + "%" : "Input GST " + Convert.ToInt32(item.TaxRate).ToString() + "%";
                            taxgroupnfo = await taxManager.GetTaxGroupByNameAsync(srequest, taxgroupname);
                            if (taxgroupnfo.Result != null)
                                itemreq.TaxGroupId = taxgroupnfo.Result.TaxGroupId;
                            else if (taxgroupnfo.Result == null && Invoice.Cancelled == false)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Tax Group " + taxgroupname + " Not Found For SKU " + item.MaterialCode);
                            }

                        }
                        else if (Invoice.Cancelled == false)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Tax Group " + taxgroupname + " Not Found For SKU " + item.MaterialCode);
                        }

                        // For inventory type ids 0, 1, 2, 3 or 4 with a resolved tax group, the
                        // line's account is the ledger configured for sales credit invoices with
                        // this LobId and tax group, and a missing ledger is an error. Other types
                        // leave AccountId unset.
                        var inventoryTypeId = iteminfo.Result.InventoryTypeId;
                        if (inventoryTypeId == 2 || inventoryTypeId == 1 || inventoryTypeId == 3 || inventoryTypeId == 4 || inventoryTypeId == 0)
                        {
                            if (taxgroupnfo != null)
                            {
                                if (taxgroupnfo.Result != null)
                                {
                                    var LedgerDefModel = await InvoiceManager.GetLedgerByTaxGroupAsync(srequest, InvoiceType.SalesInvoice, InvoiceMode.CreditInvoice, req.LobId, taxgroupnfo.Result.TaxGroupId);

                                    if (LedgerDefModel.Result != null)
                                    {

                                        itemreq.AccountId = LedgerDefModel.Result.LedgerId;
                                    }
                                    else if (Invoice.Cancelled == false)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Account Not Configured for the item ");
                                    }
                                }
                            }
                        }


                        var Taxes = new List<AmountTax>();

                        // The tax codes of the chosen group decide the line's tax rows. A group
                        // that returns no taxes leaves the line with an empty tax list.
                        var taxesResult = await taxManager.GetTaxesAsync(srequest, itemreq.TaxGroupId);
                        if (taxesResult.Result.Count > 0)
                        {
                            // Without IGST, one row is added for each tax in the group, and each
                            // row carries the line's assessable amount and its CGST figure. For
                            // example, a group with two taxes and CGST 9 yields two rows of 9.
                            if (item.IGST == 0)
                            {
                                if (taxesResult.Result != null)
                                {


                                    foreach (Tax ob in taxesResult.Result)
                                    {
                                        AmountTax amountTax = new AmountTax();
                                        amountTax.AccountId = ob.LedgerId;
                                        amountTax.AssessableAmount = item.AssessableAmount;
                                        amountTax.TaxAmount = item.CGST;
                                        amountTax.Description = "";
                                        amountTax.TaxCodeId = ob.TaxCodeId;
                                        amountTax.TaxCodeName = ob.TaxCodeName;
                                        amountTax.Rate = item.TaxRate;

                                        // A tax flagged IsBranchWiseLedger takes the ledger
                                        // configured for req.BranchId when one exists; otherwise
                                        // it keeps the tax's own LedgerId.
                                        if (ob.IsBranchWiseLedger)
                                        {
                                            var branchwiseledgerinfo = await taxManager.GetBranchWiseLedgerAsync(srequest, ob.TaxId, req.BranchId);
                                            if (branchwiseledgerinfo.Result != null)
                                                amountTax.AccountId = branchwiseledgerinfo.Result.LedgerId;
                                        }
                                        Taxes.Add(amountTax);
                                    }

                                }
                            }
                            else
                            {
                                // With IGST, a single row uses the group's first tax and carries
                                // IGST + CGST + SGST. For example, IGST 18 with CGST and SGST at 0
                                // gives one row of 18.
                                AmountTax amountTax = new AmountTax();
                                amountTax.AccountId = taxesResult.Result[0].LedgerId;
                                amountTax.AssessableAmount = item.AssessableAmount;
                                amountTax.TaxAmount = item.IGST + item.CGST + item.SGST;
                                amountTax.Description = "";
                                amountTax.TaxCodeId = taxesResult.Result[0].TaxCodeId;
                                amountTax.TaxCodeName = taxesResult.Result[0].TaxCodeName;
                                amountTax.Rate = item.TaxRate;

                                if (taxesResult.Result[0].IsBranchWiseLedger)
                                {
                                    var branchwiseledgerinfo = await taxManager.GetBranchWiseLedgerAsync(srequest, taxesResult.Result[0].TaxId, req.BranchId);
                                    if (branchwiseledgerinfo.Result != null)
                                        amountTax.AccountId = branchwiseledgerinfo.Result.LedgerId;
                                }
                                Taxes.Add(amountTax);
                            }
                        }
                        itemreq.InvoiceItemTaxes = Taxes;
                        InvoiceItemlist.Add(itemreq);
                    }

                    // The manager found for the last LobId and the ship-to address becomes the
                    // salesperson only when no delivery was found. This replaces the salesperson
                    // chosen earlier.
                    var manager = await contactManager.GetManagerAsync(srequest,req.LobId, req.ShipToAddressId);
                    if (manager.Result != null && dcinfo.Result == null)
                    {
                        req.SalesPersonId = manager.Result.EmployeeId;
                    }


                    req.InvoiceItems = InvoiceItemlist;


                    // The header tax is the sum of CGST, SGST and IGST over all payload lines, so
                    // two lines with CGST 9 and SGST 9 each give TaxAmount 36. The total,
                    // assessable and discount amounts come from the payload header, not from the
                    // built lines.
                    var cgst = Invoice.InvoiceItems.Select(x => x.CGST).Sum();
                    var sgst = Invoice.InvoiceItems.Select(x => x.SGST).Sum();
                    var igst = Invoice.InvoiceItems.Select(x => x.IGST).Sum();

                    req.TaxAmount = cgst + sgst + igst;
                    req.TotalAmount = Invoice.TotalAmount;
                    req.AssessableAmount = Invoice.AssessableAmount;
                    req.DiscountAmount = Invoice.DiscountAmount;




                    // Every public property of the Invoice type is copied by reflection into the
                    // expando under its lowercased name. ExpandoObject's Add throws on an existing
                    // key, so the later Add calls for invoiceitem, iscalculatedrow, iscancelled
                    // and isschedulerinvoice need names that are not among the copied properties.
                    foreach (var propertyInfo in typeof(Invoice).GetProperties())
                    {
                        var currentValue = propertyInfo.GetValue(req);
                        expando.Add(propertyInfo.Name.ToLower(), currentValue);

                    }

                    // The invoice number leaves as journalno instead of invoiceno. journalid 0 and
                    // the other fixed values fill the journal fields, and refno carries the
                    // payload's DeliveryNumber.
                    expando.Remove("invoiceno");


                    expando["journalno"] = req.InvoiceNo;
                    expando["journalid"] = 0;
                    expando["journaldate"] = Invoice.InvoiceDate;
                    expando["waybillno"] = " ";
                    expando["refid"] = "0";
                    expando["systemnotes"] = " ";
                    // The sales invoice type is set on req, and its enum name is written to the
                    // invoicetypename key.
                    req.InvoiceTypeId = (int)InvoiceType.SalesInvoice;
                    req.InvoiceTypeName =InvoiceType.SalesInvoice.ToString();
                    expando["invoicetypename"] = req.InvoiceTypeName;
                    expando["refno"] = Invoice.DeliveryNumber;
                    // The whole req object is nested under invoiceitem next to the flattened
                    // fields. The flags mark the data as a calculated row coming from the
                    // scheduler.
                    expando.Add("invoiceitem", req);
                    expando.Add("iscalculatedrow", true);
                    expando.Add("iscancelled", Invoice.Cancelled);
                    expando.Add("isschedulerinvoice", true);
                    // Stage, TCS, version and table-name keys are removed after flattening; Remove
                    // on a key that is not present just returns false.
                    expando.Remove("stagename");
                    expando.Remove("tcsapplied");
                    expando.Remove("tcsamount");
                    expando.Remove("tcsadjustment");
                    expando.Remove("tcstaxrate");
                    expando.Remove("tcstaxcodeid");
                    expando.Remove("tcstaxcodeaccountidid");
                    expando.Remove("VersionGuid");
                    expando.Remove("__tablename");


                    object formObj = new FormActionResponse() as IDictionary<string, object>;

                    var jsondata = JsonSerializer.Serialize(expando);
                    formObj = Unibase.Core.Helpers.JsonHelper.DeserializeJson(jsondata, typeof(FormActionResponse));
                }

                // The cancel path and the create path both return the expando as Obj.
                res.Obj = expando as ExpandoObject;
            }
            else
            {
                // Requests without the integration key return the original object; because of the
                // as-cast, Obj is null when that object is not an ExpandoObject.
                res.Obj = dictObj as ExpandoObject;
            }
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", res);
        }
    }
}
