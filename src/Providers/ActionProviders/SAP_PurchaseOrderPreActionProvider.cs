/*
 * Checks a purchase-order form submission before it is saved. When the request carries an
 * "isintegration" key, it builds a new expando for the form from the incoming fields plus lookups;
 * otherwise it returns the request object unchanged. On the integration path it requires, in
 * order: the installed purchase-order app, a new order number, an order date, a SAPCIN, a
 * bill-from name and a plant code, and resolves each to ids through managers taken from the
 * dependency container. Item rows arrive as a JSON string; each is matched by SKU, all must share
 * one lob, and they are serialized back. A salesperson and a payment term are then looked up, and
 * the first missing or unmatched value ends the call with an error response.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Paybacks.Attendances.Infos;
using static Galmelio.Providers.Resources;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using CALBETRA.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace CALBETRA.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider that returns the form object it prepared and the default primary key.
    /// The platform picks it up through the members below rather than by its class name.
    /// </summary>
    class SAP_PurchaseOrderPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Assembly-qualified type name in "namespace.type,assembly" form, which matches this class
        /// and the CALBETRA assembly.
        /// </summary>
        public string ControllerClass
        {
            get
            {
                return "CALBETRA.Providers.ActionProviders.SAP_PurchaseOrderPreActionProvider,CALBETRA";

            }
        }
        public string FormActionName
        {
            get
            {
                return "SAP Purchase Order Pre Action Provider";
            }
        }

        public string Description
        {
            get
            {
                return "SAP_PurchaseOrderPreActionProvider";

            }
        }
        /// <summary>
        /// Key from the shared provider resources that ties this provider to its purchase-order
        /// action entry.
        /// </summary>
        public UniqueKey UniqueId
        {
            get
            {
                return Galmelio.Providers.Resources.ActionProviders.SAP_PurchaseOrder;
            }
        }
        public int ActionType => 1;

        /// <summary>
        /// Returns either an error response carrying code "1" and a message, or a success response
        /// whose object is the prepared expando and whose key is providerObject.DefaultPKValue. The
        /// success response is never a partially built object, because each failed check returns
        /// before the response is created.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var pkValue = providerObject.IdValue;
            var reqObj = providerObject.RequestObject;
            List<DocParameter> docParameters = providerObject.DocParametersList;
            var defaultPK = providerObject.DefaultPKValue;
            var req = SelectRequest.FromRequest(request);
            var reqObjAsExpando = reqObj as IDictionary<string, dynamic>;

            // Only the presence of the key matters here; its value is not read.
            if (reqObjAsExpando.ContainsKey("isintegration"))
            {
                // Copies the incoming fields under lower-cased keys, so "OrderNo" and "orderno"
                // are both found below. If two incoming keys differ only in case, Add throws on
                // the duplicate key.
                IDictionary<string, dynamic> reqObjLower = new ExpandoObject();

                foreach (var item in reqObjAsExpando)
                {
                    reqObjLower.Add(item.Key.ToLower(), item.Value);
                }
                // Output object for the integration path, built separately from the incoming
                // fields. Only the values assigned below reach the form.
                IDictionary<string, object> eobj = new ExpandoObject();
                eobj.Add("isintegration", true);


                var companyManager = DependencyConfig.Resolve<ICompanyManager>();
                // Two different IContactManager interfaces are used. The CALBETRA one maps a
                // SAPCIN to an organization id; the Galmelio one loads the organization and finds
                // the salesperson.
                var contactManager = DependencyConfig.Resolve<CALBETRA.Managers.IContactManager>();
                var contactMgr = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();

                var lobManager = DependencyConfig.Resolve<ILobManager>();
                var itemManager = DependencyConfig.Resolve<IItemManager>();
                var orderManager = DependencyConfig.Resolve<Galmelio.Transact.Orders.Managers.IOrderManager>();
                var paymentTermManager = DependencyConfig.Resolve<IPaymentTermManager>();
                var addressMgr = DependencyConfig.Resolve<IAddressManager>();
                var appManager = DependencyConfig.Resolve<IAppManager>();
                // Values resolved in earlier steps and reused later: orgId for the address and
                // payment-term lookups, lobId and billFromAddressId for the salesperson, and
                // branchId for item availability. branchCode and lobName feed only the salesperson
                // error message.
                long orderId = 0;
                string orderNo = "";
                long orgId = 0;
                long lobId = 0;
                long branchId = 0;
                long billFromAddressId = 0;
                string branchCode = "";
                string lobName = "";
                string appCode = "Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder";

                // The installed app id is put on the form object; without the app the request
                // stops here.
                var appResponse = await appManager.GetInstalledAppAsync(req, appCode);
                if (appResponse.Result != null)
                {
                    eobj["installedappid"] = appResponse.Result.InstalledAppId;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Purchase Order App not found");
                }

                if (reqObjLower.ContainsKey("orderno"))
                {
                    orderNo = reqObjLower["orderno"].ToString();
                    // An order number that is already on file is rejected, so this path only
                    // prepares new orders.
                    var orderResponse = await orderManager.GetOrderByOrderNoAsync(req, orderNo);
                    if (orderResponse.Result != null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"OrderNo - '{orderNo}' already exists");
                    }
                    else
                    {
                        var orderInfo = new Order();
                        // Seeds the output with every public property of a fresh Order, under
                        // lower-cased names and with default values. Existing keys such as
                        // isintegration and installedappid are left alone, and the assignments
                        // that follow overwrite the seeded defaults.
                        var orderProperties = typeof(Order).GetProperties();
                        foreach (var prop in orderProperties)
                        {
                            var value = prop.GetValue(orderInfo);
                            if (!eobj.ContainsKey(prop.Name.ToLower()))
                            {
                                eobj.Add(prop.Name.ToLower(), value);
                            }
                        }

                        eobj["orderno"] = orderNo;
                        eobj["orderid"] = orderId;
                        // Both dates are set to the current UTC date as day-month-year text,
                        // regardless of the incoming order date.
                        eobj["expecteddeliverydate"] = DateTime.UtcNow.ToString("dd-MM-yyyy");
                        eobj["refdate"] = DateTime.UtcNow.ToString("dd-MM-yyyy");
                        eobj["division"] = 10;
                        eobj["ordertypeid"] = 2;
                        eobj["istaxinclusive"] = false;
                        eobj["paymentmethodid"] = 0;
                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"OrderNo is Mandatory");
                }
                if (reqObjLower.ContainsKey("orderdate"))
                {

                    // The order date is copied as text without parsing or format checks.
                    eobj["orderdate"] = reqObjLower["orderdate"].ToString();
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"OrderDate is Mandatory");
                }
                if (reqObjLower.ContainsKey("sapcin"))
                {
                    var sapCin = reqObjLower["sapcin"].ToString();
                    // A result of 0 means no organization matched, and that case is reported as
                    // not found.
                    orgId = await contactManager.GetOrganizationBySAPCinAsync(req, sapCin);
                    eobj["organizationid"] = orgId;
                    if (orgId != 0)
                    {
                        // orgcontactid is set only when the organization loads; otherwise it keeps
                        // the default seeded from Order.
                        var orgResponse = await contactMgr.GetOrganizationAsync(req, orgId);
                        if (orgResponse.Result != null)
                        {
                            var orgContactId = orgResponse.Result.DefaultOrgContactId;
                            eobj["orgcontactid"] = orgContactId;
                        }
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"SAPCIN - {sapCin} Not Found");
                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"SAPCIN is Mandatory");
                }

                if (reqObjLower.ContainsKey("billfrom"))
                {
                    var contactName = reqObjLower["billfrom"].ToString();

                    // The bill-from value is matched as an address name within the resolved
                    // organization. The one address id found is used for the branch, bill-from and
                    // ship-from fields, and its name is kept for the salesperson error text.
                    var addressRes = await addressMgr.GetAddressByNameAsync(req, orgId, contactName);
                    if (addressRes.Result != null)
                    {
                        billFromAddressId = addressRes.Result.ContactAddressId;
                        branchCode = addressRes.Result.AddressName;
                        eobj["branchid"] = billFromAddressId;
                        eobj["billfromaddressid"] = billFromAddressId;
                        eobj["shipfromaddressid"] = billFromAddressId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"BillFrom - {contactName} Not Found");
                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"BillFrom is Mandatory");
                }

                if (reqObjLower.ContainsKey("plantcode"))
                {
                    var plantCode = reqObjLower["plantcode"].ToString();

                    // The plant code resolves to a branch. Its id fills both billing and shipping
                    // address ids, and it is also the branch used for item stock checks.
                    var branchResponse = await companyManager.GetBranchbyCodeAsync(req, plantCode);
                    if (branchResponse.Result != null)
                    {
                        branchId = branchResponse.Result.BranchId;
                        eobj["billingaddressid"] = branchId;
                        eobj["shippingaddressid"] = branchId;
                        eobj["companyid"] = branchResponse.Result.CompanyId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"PlantCode - {plantCode} Not Found");
                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"PlantCode is Mandatory");
                }
                // When no orderitems key is present this block is skipped, lobId stays 0, and the
                // salesperson and payment-term lookups run with lob 0.
                if (reqObjLower.ContainsKey("orderitems"))
                {
                    // Items are expected as a JSON array string, for example
                    // [{"MaterialCode":"A1","RowTotal":"20","UnitPrice":"10","Quantity":"2"}].
                    // Each row's keys are lower-cased just like the top-level fields.
                    dynamic orderItemsObj = reqObjLower["orderitems"].ToString();
                    dynamic expandoObjList = JsonHelper.DeserializeJson(orderItemsObj, typeof(List<ExpandoObject>));
                    var orderItems = new List<OrderItem>();
                    int itemCount = 0;
                    foreach (dynamic s in expandoObjList)
                    {
                        var orderitem = new OrderItem();
                        IDictionary<string, object> items = new ExpandoObject();
                        var rowItem = s as IDictionary<string, dynamic>;
                        foreach (var item in rowItem)
                        {
                            items.Add(item.Key.ToLower(), item.Value);
                        }
                        if (items.ContainsKey("materialcode"))
                        {
                            var materialCode = items["materialcode"].ToString();
                            decimal rowTotal = 0;
                            decimal unitPrice = 0;

                            if (items.ContainsKey("rowtotal"))
                            {
                                // Values are converted through their string form with
                                // Convert.ToDecimal, which uses the current culture. Text that is
                                // not a number throws a FormatException rather than producing an
                                // error response.
                                rowTotal = Convert.ToDecimal(items["rowtotal"].ToString());
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"RowTotal is Mandatory");
                            }
                            if (items.ContainsKey("unitprice"))
                            {
                                unitPrice = Convert.ToDecimal(items["unitprice"].ToString());
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"UnitPrice is Mandatory");
                            }
                            var itemResponse = await itemManager.GetItemBySKUAsync(req, materialCode);
                            if (itemResponse.Result != null)
                            {
                                var itemId = itemResponse.Result.ItemId;
                                var itemName = itemResponse.Result.ItemName;
                                var priceListId = itemResponse.Result.PriceListId;
                                // The first item sets lobId, and every later item must carry the
                                // same lob. For example, items in lobs 5, 5 and 7 return the
                                // multiple-lobs error at the third item.
                                if (itemCount > 0)
                                {
                                    if (lobId != itemResponse.Result.LobId)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Items are from multiple Lobs");
                                    }
                                }
                                lobId = itemResponse.Result.LobId;
                                if (orderId != 0)
                                {
                                    // When an order id is set, an existing line for the same item
                                    // is loaded and updated in place instead of starting from a
                                    // new OrderItem.
                                    var orderItemRes = await orderManager.GetOrderItembyOrderandItemAsync(req, orderId, itemId);
                                    if (orderItemRes.Result != null)
                                    {
                                        orderitem = orderItemRes.Result;
                                    }
                                }

                                if (items.ContainsKey("quantity"))
                                {
                                    var quantity = Convert.ToDecimal(items["quantity"].ToString());
                                    orderitem.Quantity = quantity;
                                    // Packs is set to the same value as Quantity.
                                    orderitem.Packs = quantity;
                                }
                                else
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Quantity is Mandatory");
                                }
                                // Stock is read for the plant branch and rounded away from zero
                                // through the platform helper before it is stored on the line.
                                var availableRes = await itemManager.GetItemAvailabilityAsync(req, itemId, branchId, false);
                                decimal availableQty = Unibase.Platform.Helpers.RoundHelper.AwayFromZero(req, availableRes.Result.Quantity);
                                orderitem.AvailableQty = availableQty;
                                orderitem.ItemId = itemId;
                                orderitem.PriceListId = priceListId;
                                orderitem.RowTotal = rowTotal;
                                orderitem.UnitPrice = unitPrice;
                                // The lob is fetched again for every row, but its name is used
                                // only in the salesperson error message.
                                var lobResponse = await lobManager.GetLobAsync(req, lobId);

                                if (lobResponse.Result != null)
                                {
                                    lobName = lobResponse.Result.LobName;
                                }
                                // The same lob id is written on every row, since all rows must
                                // share it.
                                eobj["lobid"] = lobId;
                                itemCount++;
                                orderItems.Add(orderitem);

                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Item with SKU {materialCode} not found");
                            }

                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"MaterialCode is Mandatory");
                        }
                    }
                    //Json Serialise
                    eobj["OrderItems"] = JsonSerializer.Serialize(orderItems);
                    // The item list is stored as a JSON string, not as a list of objects, with
                    // orderitemid reset to 0.
                    eobj["orderitemid"] = 0;
                    eobj["OrderNo"] = orderNo;

                }

                // The salesperson is the employee found for the item lob and the bill-from
                // address; if none is found the request fails.
                var contactResponse = await contactMgr.GetManagerAsync(req, lobId, billFromAddressId);
                if (contactResponse.Result != null)
                {
                    var empId = contactResponse.Result.EmployeeId;
                    eobj["salespersonid"] = empId;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Sales Person not found for Lob - {lobName}, Branch - {branchCode}");
                }
                //PaymentTerms

                var paymentTermRes = await paymentTermManager.GetPaymentTermByOrgAsync(req, orgId, lobId);

                // A payment term set for this organization and lob takes precedence; the default
                // term is used only when there is none. An error is returned only when neither
                // exists.
                if (paymentTermRes.Result == null)
                {
                    paymentTermRes = await paymentTermManager.GetDefaultPaymentTermAsync(req);
                }
                if (paymentTermRes.Result != null)
                {
                    long paymentTermId = paymentTermRes.Result.PaymentTermId;
                    eobj["paymenttermid"] = paymentTermId;
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", $"Payment Term is Required");
                }
                var formResponse = new FormActionResponse();
                // PkValue is always the default key supplied by the caller, not an id from any
                // lookup.
                formResponse.Obj = eobj as ExpandoObject;
                formResponse.PkValue = defaultPK;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formResponse);
            }
            else
            {
                // Requests without the integration flag are returned as they came in, with no
                // checks or lookups.
                var formResponse = new FormActionResponse();
                formResponse.Obj = reqObjAsExpando as ExpandoObject;
                formResponse.PkValue = defaultPK;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formResponse);

            }

        }


        /// <summary>
        /// A new empty list is returned on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>();

            }
        }

    }
}
