/*
 * Turns an integration payload into purchase DC data, or passes ordinary form requests through
 * with a small stage adjustment. For a request object that has an isintegration key, it copies the
 * payload with lowercased keys and takes one of three routes. A true cancelled flag moves the DC
 * found by refno to its Void stage. An orderno that matches an existing DC rewrites that DC's
 * header, lines and the linked order's stage in place. Otherwise it builds a new DC object from a
 * Dc template, resolving customer, ship-from branch, addresses, items and number series through
 * the resolved managers. Every route returns an ActionResponse, with errors as a code string and
 * message; the cancel and update routes return a null Obj, and all lookups share one SelectRequest
 * that the order-status step can re-sort.
 */
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Infos;
using Galmelio.CRM.Places.Managers;
using static Galmelio.Providers.Resources;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact;

namespace CALBETRA.Providers.ActionProviders
{
    /// <summary>
    /// Form action provider whose metadata properties tie it to the Actions.SAP_Dc app and whose
    /// ExecuteAsync does all the work; the class declares no fields, and every manager it needs is
    /// resolved inside ExecuteAsync on each call.
    /// </summary>
    public class SAP_DcPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Assembly-qualified type name in the form namespace.type,assembly, so it has to change if
        /// the class, its namespace or the CALBETRA assembly is renamed.
        /// </summary>
        public string ControllerClass => "CALBETRA.Providers.ActionProviders.SAP_DcPreActionProvider,CALBETRA";

        public string FormActionName => "SAP Dc Pre Action Provider";
        public string Description => "SAP_DcPreActionProvider";
        public UniqueKey UniqueId => Galmelio.Providers.Resources.ActionProviders.SAP_Dc;
        public int ActionType => 1;
        /// <summary>
        /// Builds a new single-item list on every read, so a caller that modifies the returned list
        /// does not affect later reads.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.SAP_Dc };

        /// <summary>
        /// Branches first on whether the request object is null, then on whether it carries an
        /// isintegration key; failures are returned as error responses rather than thrown, apart
        /// from exceptions raised by conversions such as Convert.ToBoolean or Convert.ToInt64 on
        /// malformed values.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var DocParameters = providerObject.DocParametersList;
            var PkValue = providerObject.DefaultPKValue;
            // Built once and reused by every lookup below; the order-status step later adds a sort
            // to this same instance.
            var selectRequest = SelectRequest.FromRequest(request);
            // The dynamic request object is viewed as a dictionary so keys can be probed with
            // ContainsKey; a null object takes the final else branch and is echoed back.
            IDictionary<string, dynamic> requestObj = obj;
            if (requestObj != null)
            {
                // Only the presence of the isintegration key matters, not its value, and the check
                // runs on the original keys, before they are lowercased.
                if (requestObj.ContainsKey("isintegration"))
                {
                    // Copies the payload with every key lowercased so later lookups such as
                    // orderno or refno match whatever casing the sender used; two keys differing
                    // only in case would collide, and the dictionary Add throws on a duplicate
                    // key.
                    IDictionary<String, dynamic> expandoObj = new ExpandoObject();
                    foreach (var item in requestObj)
                    {
                        var keyName = item.Key;
                        var value = item.Value;
                        (expandoObj as IDictionary<String, Object>).Add(keyName.ToLower(), value);
                    }

                    // For Dc Object
                    IDictionary<String, Object> returnexpandoObj = new ExpandoObject();
                    ICompanyManager companyManager = DependencyConfig.Resolve<ICompanyManager>();
                    IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();
                    ISeriesManager seriesManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
                    IItemManager itemManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IItemManager>();
                    IRuleManager ruleManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Automation.Managers.IRuleManager>();
                    IDcManager dcManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IDcManager>();
                    IOrderManager orderManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Orders.Managers.IOrderManager>();
                    IAppManager appManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
                    IStageManager stageManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
                    // This CALBETRA contact manager is a separate interface from the Galmelio
                    // IContactManager resolved above, and it is the one used for the customer-code
                    // lookup.
                    CALBETRA.Managers.IContactManager CALBETRAContactManager = Unibase.Dependency.DependencyConfig.Resolve<CALBETRA.Managers.IContactManager>();
                    IAddressManager addressManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.CRM.Places.Managers.IAddressManager>();
                    // Set only in the update route, from the existing DC's OrderId, and a value
                    // above zero is what triggers the order-status step.
                    long OrderID = 0;
                    // Seeds the output with every public property of a freshly constructed Dc,
                    // names lowercased and values at their defaults, so the returned object
                    // carries the full Dc shape even for fields the payload never sets.
                    var values = typeof(Galmelio.Transact.Inventory.Infos.Dc).GetProperties();
                    var dc = new Galmelio.Transact.Inventory.Infos.Dc();
                    foreach (var val in values)
                    {
                        var temp = val.GetValue(dc);
                        returnexpandoObj.Add(val.Name.ToLower(), temp);
                    }

                    // The whole original request, serialized to JSON and lowercased, becomes the
                    // DC description; the update route writes the same string to the stored DC.
                    string expandoValue = JsonSerializer.Serialize(obj).ToLower();
                    returnexpandoObj["description"] = expandoValue;
                    // Formatting the current UTC time as yyyy-MM-dd and converting it back drops
                    // the time of day, so 14:35 UTC becomes 00:00 of that same date.
                    returnexpandoObj["refdate"] = Convert.ToDateTime(DateTime.UtcNow.ToString("yyyy-MM-dd"));
                    // Integration DCs are always typed as Purchase, and the refno lookups below
                    // also filter on Purchase.
                    returnexpandoObj["dctypeid"] = (int)Enums.DcType.Purchase;
                    returnexpandoObj["istransfer"] = false;

                    // BranchId and LobID start at zero and are filled only in the new-DC route,
                    // from the ship-from branch and the items' LOB, before the series lookup uses
                    // both.
                    var BranchId = 0L;
                    var LobID = 0L;
                    string RefNo = "";
                    string DcNo = "";

                    // The payload's orderno is treated as the DC number: it is copied to the
                    // output and to DcNo, which selects between the update and create routes.
                    if (expandoObj.ContainsKey("orderno"))
                    { returnexpandoObj["orderno"] = expandoObj["orderno"].ToString(); DcNo = expandoObj["orderno"].ToString(); }

                    // RefNo stays empty when refno is absent, which makes the cancel route fail
                    // with RefNo is Mandatory and makes the update route skip its refno uniqueness
                    // check.
                    if (expandoObj.ContainsKey("refno"))
                    { returnexpandoObj["refno"] = expandoObj["refno"].ToString(); RefNo = expandoObj["refno"].ToString(); }

                    // Copied as a string here; the update route requires dcdate and converts it to
                    // DateTime for its SQL update.
                    if (expandoObj.ContainsKey("dcdate"))
                    { returnexpandoObj["dcdate"] = expandoObj["dcdate"].ToString(); }

                    var cancelled = false;
                    // The value is parsed through its string form with Convert.ToBoolean, so only
                    // true or false in any casing is accepted and anything else throws
                    // FormatException; false continues as if the key were absent.
                    if (expandoObj.ContainsKey("cancelled"))
                    {
                        cancelled = Convert.ToBoolean(expandoObj["cancelled"].ToString());
                        if (cancelled)
                        {
                            if (!string.IsNullOrEmpty(RefNo))
                            {
                                // The DC to cancel is found by refno among Purchase DCs only, not
                                // by orderno.
                                var existingDcDoc = await dcManager.GetDcByRefNoAsync(selectRequest, RefNo, (int)Enums.DcType.Purchase);
                                if (existingDcDoc.Result != null)
                                {
                                    // Stages are read for the DC's own installed app, taken from
                                    // the loaded DC.
                                    var vresponse = await stageManager.GetStagesAsync(selectRequest, existingDcDoc.Result.DcInstallAppId);
                                    if (vresponse.Result != null)
                                    {
                                        // Picks the stage named exactly Void; the stage change
                                        // carries the loaded DC's VersionGuid and current StageId
                                        // as OldStageId.
                                        var voidStageId = vresponse.Result.Where(x => x.StageName == "Void").Select(x => x.StageId).ToList();
                                        var data = new ChangeStage()
                                        {
                                            VersionGuid = existingDcDoc.Result.VersionGuid,
                                            StageId = voidStageId[0],
                                            InstalledAppId = existingDcDoc.Result.DcInstallAppId,
                                            OldStageId = existingDcDoc.Result.StageId
                                        };
                                        // Only an Error status stops here; any other status falls
                                        // through to the cancellation success response.
                                        var result = await stageManager.ChangeStageAsync(request, data);
                                        if (result.Status == ResponseStatus.Error)
                                        {
                                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", result.Message);
                                        }
                                    }
                                    else
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Stages Not Found");
                                    }
                                }
                                else
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Dc is not generated yet with RefNo: " + RefNo + " ");
                                }
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "RefNo is Mandatory");
                            }
                        }
                    }
                    // Reached only after a successful cancellation, since every failing cancel
                    // path has already returned; no DC data is produced, so Obj is null.
                    if (cancelled)
                    {
                        var response = new FormActionResponse();
                        response.Obj = null;
                        response.PkValue = PkValue;
                        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Invoice Cancelled Successfully", response);
                    }

                    // An orderno that is present and not the literal text null means the DC
                    // already exists and must be updated; every path in this branch ends in a
                    // return.
                    if (!string.IsNullOrEmpty(DcNo) && DcNo != null && DcNo != "null")
                    {
                        // The lookup is by DC number alone, with no type filter, and the DC's
                        // OrderId is kept for the order-status step.
                        var existingDcDoc = await dcManager.GetDcByDcNoAsync(selectRequest, DcNo);
                        if (existingDcDoc.Result != null)
                        {
                            OrderID = existingDcDoc.Result.OrderId;
                            // Rejects a resend of the same refno once the DC is in progress or
                            // completed. The same refno at any other stage status passes, as does
                            // any refno when the stored one is empty, while a different non-empty
                            // stored refno is rejected just below.
                            if (existingDcDoc.Result.RefNo == RefNo && (existingDcDoc.Result.StageStatusId == (long)Enums.StageStatus.Completed ||
                                existingDcDoc.Result.StageStatusId == (long)Enums.StageStatus.InProgress
                               ))
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Invoice already exist - " + RefNo);
                            }
                            else if (!string.IsNullOrEmpty(existingDcDoc.Result.RefNo))
                            {
                                // Invoice No Changed For The Particular Order.
                                if (existingDcDoc.Result.RefNo != RefNo)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Invoice No : " + RefNo + " not belongs to this Order No- " + DcNo);
                                }
                            }

                            // Stops one refno from being attached to two DCs: a Purchase DC that
                            // already has this refno under another DC number ends the update.
                            if (!string.IsNullOrEmpty(RefNo))
                            {
                                var refExistingDcDoc = await dcManager.GetDcByRefNoAsync(selectRequest, RefNo, (int)Enums.DcType.Purchase);
                                if (refExistingDcDoc.Result != null)
                                {
                                    if (refExistingDcDoc.Result.DcNo != DcNo)
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "DC is already generated  with RefNo: " + RefNo + "");
                                    }
                                }

                            }

                            // Checked only after the refno checks, so their errors take priority
                            // over a missing dcdate.
                            if (!expandoObj.ContainsKey("dcdate"))
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "DcDate is Mandatory");

                            //Dc Item Insert
                            dynamic itemsJson = new ExpandoObject();
                            // invoiceitems wins over dcitems when both are present; the chosen
                            // value is converted to its string form and parsed by JsonHelper into
                            // a list of ExpandoObject.
                            if (expandoObj.ContainsKey("invoiceitems"))
                                itemsJson = expandoObj["invoiceitems"].ToString();
                            else
                                itemsJson = expandoObj["dcitems"].ToString();

                            var invoiceItems = Unibase.Core.Helpers.JsonHelper.DeserializeJson(itemsJson, typeof(List<ExpandoObject>));

                            var dcitemsObject = new List<Galmelio.Transact.Inventory.Infos.DcItem>();
                            List<long> DcItemIds = new List<long>();
                            // Each incoming line is matched to an existing DC line by item; lines
                            // without materialcode are skipped and so never reach DcItemIds.
                            foreach (var item in invoiceItems)
                            {
                                var dcitem = new Galmelio.Transact.Inventory.Requests.DcItem();
                                IDictionary<String, Object> dcItemExpandoObj = new ExpandoObject();

                                var tempObj = (item as IDictionary<String, Object>);
                                foreach (var key in tempObj)
                                {
                                    var keyName = key.Key;
                                    var value = key.Value;
                                    dcItemExpandoObj.Add(keyName.ToLower(), value);
                                }

                                if (dcItemExpandoObj.ContainsKey("materialcode"))
                                {
                                    var materialcode = dcItemExpandoObj["materialcode"].ToString();
                                    var result = await itemManager.GetItemBySKUAsync(selectRequest, materialcode);
                                    if (result.Result != null)
                                    {
                                        // Zero pack counts or sizes are replaced by 1 on the
                                        // loaded item so the Packs and Pieces divisions below
                                        // never divide by zero.
                                        if (result.Result.PackCount == 0) { result.Result.PackCount = 1; }
                                        if (result.Result.PackSize == 0) { result.Result.PackSize = 1; }

                                        // The item has to be on this DC already: this route can
                                        // change quantities on existing lines but not add items,
                                        // and an unknown item ends the whole update with an error.
                                        var existingDCItem = await dcManager.GetDCItemsByItemandDcIdAsync(selectRequest, result.Result.ItemId, existingDcDoc.Result.DcId);
                                        if (existingDCItem.Result != null)
                                        {
                                            // If Item Found in the existing Dc
                                            DcItemIds.Add(existingDCItem.Result.DcItemId);

                                            if (dcItemExpandoObj.ContainsKey("quantity"))
                                            {
                                                var Quantity = Convert.ToDecimal(dcItemExpandoObj["quantity"].ToString());
                                                // Splits Quantity into whole packs and leftover
                                                // pieces: with Quantity 25, PackCount 2 and PackSize
                                                // 5, Packs is (int)(25 / 10) = 2 and Pieces is
                                                // Math.Round((25 - 20) / 5) = 1. The int cast
                                                // truncates, while Math.Round on a decimal rounds
                                                // halves to even, so 1.5 leftover pieces become 2
                                                // and 2.5 become 2.
                                                dcitem.Packs = (int)((Quantity) / (result.Result.PackCount * result.Result.PackSize));
                                                dcitem.Pieces = (int)Math.Round((Quantity - (dcitem.Packs * result.Result.PackCount * result.Result.PackSize)) / result.Result.PackSize);
                                                dcitem.Quantity = Quantity;
                                                dcitem.DcItemId = existingDCItem.Result.DcItemId;
                                                // DeliveredQty takes the full incoming quantity,
                                                // while order, MRP, batch and damage values are
                                                // carried over from the existing line so only the
                                                // quantities change.
                                                dcitem.DeliveredQty = Quantity;
                                                dcitem.OrderItemId = existingDCItem.Result.OrderItemId;
                                                dcitem.OrderId = existingDCItem.Result.OrderId;
                                                dcitem.DamagedQty = existingDCItem.Result.DamagedQty;
                                                dcitem.ExchangeDC = false;
                                                dcitem.MrpId = existingDCItem.Result.MrpId;
                                                dcitem.Mrp = existingDCItem.Result.Mrp;
                                                dcitem.IsFlexibleQty = true;
                                                dcitem.IsDirectDc = true;
                                                dcitem.AutoMRPAllocation = true;
                                                dcitem.BatchId = existingDCItem.Result.BatchId;
                                                dcitem.ItemId = result.Result.ItemId;
                                                dcitem.LobId = existingDcDoc.Result.LobId;
                                                dcitem.DcTypeId = existingDcDoc.Result.DcTypeId;
                                                dcitem.DcId = existingDcDoc.Result.DcId;
                                                // The line's branch comes from the DC's ship-to
                                                // address for Sales DCs and from its ship-from
                                                // address for any other type, which covers Purchase
                                                // DCs.
                                                dcitem.BranchId = existingDcDoc.Result.DcTypeId == (int)Enums.DcType.Sales
                                                    ? existingDcDoc.Result.ShipToAddressId
                                                    : existingDcDoc.Result.ShipFromAddressId;
                                            }

                                            // Each line is saved as soon as it is built, before
                                            // the next incoming line is looked up.
                                            var dcItemResult = await dcManager.SaveDcItemAsync(request, dcitem);
                                            if (dcItemResult.Status == ResponseStatus.Error)
                                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", dcItemResult.Message.ToString());
                                        }
                                        else
                                        {
                                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item with SKU " + materialcode + " not found in " + existingDcDoc.Result.RefNo + "");
                                        }
                                    }
                                    else
                                    {
                                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item with SKU " + materialcode + " not found");
                                    }
                                }
                            }
                            // Moves the DC to the first stage returned for the argument 3; when no
                            // such stage is returned, the DC keeps its current StageId.
                            long firstStageId = 0;
                            var stageResult = await stageManager.GetFirstStageAsync(selectRequest, existingDcDoc.Result.DcInstallAppId, 3);
                            if (stageResult.Result != null)
                            {
                                firstStageId = stageResult.Result.StageId;
                            }

                            // Header fields are written with a direct SQL update on
                            // galmeliotransact_dcs keyed by dcid rather than through dcManager;
                            // lastupdatedby and lastupdateddate record the caller and the UTC
                            // time.
                            var updatedValues = new Dictionary<string, object>() {
                                { "lastupdatedby",request.Identity.UserId},
                                {"lastupdateddate",DateTime.UtcNow },
                                {"description",expandoValue },
                                {"stageid",firstStageId==0?existingDcDoc.Result.StageId:firstStageId},
                                {"refno",RefNo },
                                {"dcdate",Convert.ToDateTime(expandoObj["dcdate"].ToString()) }
                            };
                            var update = new Unibase.Data.Sql.Update("galmeliotransact_dcs")
                                                  .Values(updatedValues)
                                                  .Where(Unibase.Data.Expressions.Exp.Eq("dcid", existingDcDoc.Result.DcId));
                            var returnUpdateResult = await BaseManager._repository.ExecuteAsync(request, update);
                            if (returnUpdateResult.Status == ResponseStatus.Error)
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", returnUpdateResult.Message);

                            //DcitemCleaning
                            var dcitemsagainstdc = await dcManager.GetDcItembydcIdAsync(selectRequest, existingDcDoc.Result.DcId);
                            var eliminatedcitems = dcitemsagainstdc.Result.Where(m => !DcItemIds.Contains(m.DcItemId)).ToList();
                            foreach (var items in eliminatedcitems)
                            {
                                var resultitemdelete = await dcManager.DeleteDcItemAsync(request, items.DcItemId);
                                if (resultitemdelete.Status == ResponseStatus.Error)
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", resultitemdelete.Message);
                            }

                            // Order Status Update
                            if (OrderID > 0)
                            {
                                // Compares the order's total quantity with the DC's delivered
                                // total, read back after the saves and deletions: ordered 100 and
                                // delivered 60 gives PartialSubmitted, ordered 100 and delivered
                                // 100 gives Submitted, and a delivered total above the ordered one
                                // leaves statusId at 0.
                                var statusId = 0;
                                var orderResult = await orderManager.GetOrderAsync(selectRequest, OrderID);
                                // A null result from _GetOrderItemsAsync counts as zero ordered
                                // quantity, and a Sum over no lines is also 0.
                                var orderItemsResult = await orderManager._GetOrderItemsAsync(selectRequest, OrderID);
                                decimal orderItemQty = 0;
                                if (orderItemsResult.Result != null)
                                {
                                    orderItemQty = orderItemsResult.Result.Sum(oi => oi.Quantity);
                                }

                                var dcitemsresult = await dcManager.GetDcItembydcIdAsync(selectRequest, existingDcDoc.Result.DcId);
                                decimal deliveredQty = 0;
                                if (dcitemsresult.Result != null)
                                {
                                    deliveredQty = dcitemsresult.Result.Sum(dci => dci.DeliveredQty);
                                }

                                if (orderItemQty > deliveredQty)
                                {
                                    statusId = (int)Enums.OrderStatus.PartialSubmitted;
                                    // The ascending StageIndex sort is added to the shared
                                    // selectRequest only in the partial case, so it affects the
                                    // GetFirstStageAsync call below.
                                    selectRequest.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort("StageIndex", Unibase.Data.Enums.SortOrder.Asc) });
                                }
                                else if (orderItemQty == deliveredQty)
                                {
                                    statusId = (int)Enums.OrderStatus.Submitted;
                                }

                                if (orderResult.Result != null)
                                {
                                    var stageresult = await stageManager.GetFirstStageAsync(selectRequest, orderResult.Result.InstalledAppId, statusId);
                                    if (stageresult.Result != null)
                                    {
                                        var stageId = stageresult.Result.StageId;
                                        // The order's stage changes only when it differs from the
                                        // target stage, and the order's status id is written only
                                        // after that stage change has succeeded.
                                        if (stageId != orderResult.Result.StageId)
                                        {
                                            var data = new ChangeStage()
                                            {
                                                StageId = stageId,
                                                InstalledAppId = orderResult.Result.InstalledAppId,
                                                OldStageId = orderResult.Result.StageId,
                                                VersionGuid = orderResult.Result.VersionGuid
                                            };
                                            var result = await stageManager.ChangeStageAsync(request, data);
                                            if (result.Status == ResponseStatus.Error)
                                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", result.Message);
                                            var resultOrderAsync = await orderManager.UpdateOrderStatusIdAsync(request, OrderID, statusId);
                                        }
                                    }
                                }
                            }

                            // Response
                            var result1 = new ActionResponse<ExpandoObject>();
                            var response = new FormActionResponse();
                            response.Obj = null;
                            response.PkValue = PkValue;
                            // The DC was written in place, so the update route returns no object
                            // and only echoes PkValue.
                            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Dc Updated Sucessfully", response);
                        }
                        else
                        {
                            // An orderno that matches no DC is an error; a new DC is built only
                            // when orderno is empty or the text null.
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Invoice not found - " + DcNo);
                        }
                    }
                    else if (string.IsNullOrEmpty(DcNo) || DcNo.ToLower() == "null")
                    {
                        var existingDcDoc = await dcManager.GetDcByRefNoAsync(selectRequest, RefNo, (int)Enums.DcType.Purchase);
                        if (existingDcDoc.Result != null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "DC is already generated  with RefNo: " + RefNo + "");
                        }
                    }

                    // From here on a new DC is being built: customercode is read without a
                    // presence check and resolved to an organization id through the CALBETRA
                    // contact manager, where 0 means not found.
                    var customercode = expandoObj["customercode"].ToString();
                    long organizationId = await CALBETRAContactManager.GetOrganizationBySAPCinAsync(selectRequest, customercode);
                    if (organizationId == 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "CustomerCode - " + customercode + " Not Found");
                    }

                    returnexpandoObj["organizationid"] = organizationId;
                    // The calling user becomes the sales person of the new DC.
                    returnexpandoObj["salespersonid"] = request.Identity.UserId;

                    // shipfrom is a branch code; the branch's id fills both the ship-from and
                    // bill-from addresses and is kept in BranchId for the series lookup, and its
                    // company becomes the DC's company.
                    if (expandoObj.ContainsKey("shipfrom"))
                    {
                        string shipFromCode = expandoObj["shipfrom"].ToString();
                        var result = await companyManager.GetBranchbyCodeAsync(selectRequest, shipFromCode);
                        if (result.Result != null)
                        {
                            BranchId = result.Result.BranchId;
                            returnexpandoObj["shipfromaddressid"] = BranchId;
                            returnexpandoObj["billfromaddressid"] = BranchId;
                            returnexpandoObj["companyid"] = result.Result.CompanyId;
                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "ShipFrom Portal " + shipFromCode + " Not Found");
                        }
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Ship From is Mandatory");
                    }

                    // The organization's first returned address is used for both bill-to and
                    // ship-to, so which address is chosen depends on the order
                    // GetAddressesByContactIdAsync returns.
                    var addressResult = await addressManager.GetAddressesByContactIdAsync(selectRequest, organizationId);
                    if (addressResult.Result.Count > 0)
                    {
                        returnexpandoObj["billtoaddressid"] = addressResult.Result[0].ContactAddressId;
                        returnexpandoObj["shiptoaddressid"] = addressResult.Result[0].ContactAddressId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Address Does Not Exist");
                    }

                    //  Dc Item Posting
                    if (expandoObj.ContainsKey("dcitems") || expandoObj.ContainsKey("invoiceitems"))
                    {
                        var tempObj1 = obj;

                        dynamic itemsJson = new ExpandoObject();
                        if (expandoObj.ContainsKey("invoiceitems"))
                            itemsJson = expandoObj["invoiceitems"].ToString();
                        else
                            itemsJson = expandoObj["dcitems"].ToString();
                        var invoiceItems = Unibase.Core.Helpers.JsonHelper.DeserializeJson(itemsJson, typeof(List<ExpandoObject>));

                        var dcitems = new List<Galmelio.Transact.Inventory.Infos.DcItem>();
                        // Counts accepted lines so the LOB check skips the first one, which sets
                        // LobID for the rest.
                        var count = 0;
                        List<Galmelio.Transact.Inventory.Requests.DcItem> dcItemList = new List<Galmelio.Transact.Inventory.Requests.DcItem>();

                        foreach (var item in invoiceItems)
                        {
                            var dcitem = new Galmelio.Transact.Inventory.Requests.DcItem();
                            IDictionary<String, Object> dynamicObj = new ExpandoObject();
                            var temp = (item as IDictionary<String, Object>);

                            foreach (var key in temp)
                            {

                                var keyName = key.Key;
                                dynamicObj.Add(keyName.ToLower(), key.Value);
                            }
                            if (dynamicObj.ContainsKey("materialcode"))
                            {
                                var materialcode = dynamicObj["materialcode"].ToString();
                                var result = await itemManager.GetItemBySKUAsync(selectRequest, materialcode);
                                if (result.Result != null)
                                {
                                    if (result.Result.PackCount == 0) { result.Result.PackCount = 1; }
                                    if (result.Result.PackSize == 0) { result.Result.PackSize = 1; }
                                    var itemId = result.Result.ItemId;
                                    var itemName = result.Result.ItemName;
                                    var priceListId = result.Result.PriceListId;
                                    // All items must share one LOB: a first item in LOB 4 followed
                                    // by one in LOB 7 returns an error, and the LOB of the last
                                    // accepted item becomes the DC's lobid.
                                    if (count > 0)
                                    {
                                        if (LobID != result.Result.LobId)
                                        {
                                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Items are from multiple Lobs");
                                        }
                                    }
                                    LobID = result.Result.LobId;
                                    returnexpandoObj["lobid"] = LobID;
                                    if (dynamicObj.ContainsKey("quantity"))
                                    {
                                        var Quantity = Convert.ToDecimal(dynamicObj["quantity"].ToString());
                                        // Same pack and piece split as in the update route; these
                                        // lines are not tied to an order, so order, MRP, batch and
                                        // damage fields are set to zero.
                                        dcitem.Packs = (int)((Quantity) / (result.Result.PackCount * result.Result.PackSize));
                                        dcitem.Pieces = (int)Math.Round((Quantity - (dcitem.Packs * result.Result.PackCount * result.Result.PackSize)) / result.Result.PackSize);
                                        dcitem.Quantity = Quantity;
                                        dcitem.DeliveredQty = Quantity;
                                        dcitem.OrderItemId = 0;
                                        dcitem.OrderId = 0;
                                        dcitem.DamagedQty = 0;
                                        dcitem.ExchangeDC = false;
                                        dcitem.MrpId = 0;
                                        dcitem.Mrp = 0;
                                        dcitem.IsFlexibleQty = true;
                                        dcitem.IsDirectDc = true;
                                        dcitem.AutoMRPAllocation = true;
                                        dcitem.BatchId = 0;
                                        dcitem.ItemId = result.Result.ItemId;
                                    }
                                    dcItemList.Add(dcitem);
                                    count++;
                                }
                                else
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item with SKU " + materialcode + " not found");
                                }
                            }
                        }
                        // The line list is stored as a JSON string under the key DcItem,
                        // capitalized unlike the other output keys, and dcitemid is set to 0.
                        returnexpandoObj["DcItem"] = JsonSerializer.Serialize(dcItemList);
                        returnexpandoObj["dcitemid"] = 0;
                    }

                    // Finds the installed DC app by name to pick a number series: a series setting
                    // for this LOB, branch and app wins, with the app's active series as the
                    // fallback when no setting is returned.
                    var seriesName = "Galmelio_Extension_Transact_DC_App_DC";
                    var seriesId = 0L;
                    var appResult = await appManager.GetInstalledAppAsync(selectRequest, seriesName);
                    if (appResult.Result != null)
                    {
                        long installedAppId = appResult.Result.InstalledAppId;

                        // Only the first series setting is used when several are returned.
                        var seriesSettings = await ruleManager.GetSeriesSettingsAsync(selectRequest, LobID, BranchId, installedAppId);
                        if (seriesSettings.Result != null)
                        {
                            if (seriesSettings.Result.Count != 0)
                            {
                                seriesId = seriesSettings.Result[0].SeriesId;
                                returnexpandoObj["seriesid"] = seriesId;
                            }
                            else
                            {
                                var seriesresults = await seriesManager.GetActiveSeriesAsync(selectRequest, installedAppId);
                                if (seriesresults.Result != null)
                                {
                                    seriesId = seriesresults.Result.SeriesId;
                                    returnexpandoObj["seriesid"] = seriesId;
                                }
                                else
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series Not Found");
                                }
                            }
                        }
                    }
                    // A missing installed app or a null settings result leaves seriesId at 0,
                    // which also ends in Series Not Found.
                    if (seriesId == 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series Not Found");
                    }

                    // Success returns the built object as Obj with the original PkValue; this
                    // method does not insert the new DC itself.
                    var formResponse = new FormActionResponse();
                    formResponse.Obj = returnexpandoObj as System.Dynamic.ExpandoObject;
                    formResponse.PkValue = PkValue;

                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formResponse);
                }
                else
                {
                    // Ordinary form requests must carry dcid and orderid keys, whose values are
                    // converted to long through their string form.
                    var propdcId = Convert.ToInt64(requestObj["dcid"].ToString());
                    var propOrderdId = Convert.ToInt64(requestObj["orderid"].ToString());
                    // A DC started from an existing order, with orderid set and dcid 0, is placed
                    // on the first stage returned for the argument 1 of the DC app; any other
                    // request passes through without a stage change.
                    if (propOrderdId != 0 && propdcId == 0)
                    {
                        IAppManager appManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
                        var appResult = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_DC_App_DC");
                        IStageManager stageManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
                        var resultStage = await stageManager.GetFirstStageAsync(selectRequest, appResult.Result.InstalledAppId, 1);
                        if (resultStage.Result != null)
                        {
                            requestObj["stageid"] = resultStage.Result.StageId;
                        }
                    }
                    var formResponse = new FormActionResponse();
                    // Returns the caller's own object, possibly with stageid added, rather than a
                    // copy.
                    formResponse.Obj = requestObj as System.Dynamic.ExpandoObject;
                    formResponse.PkValue = PkValue;

                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formResponse);
                }
            }
            else
            {
                // With no request object there is nothing to prepare, so success is returned with
                // a null Obj and the default PkValue.
                var vresponse = new FormActionResponse();
                vresponse.Obj = requestObj as System.Dynamic.ExpandoObject;
                vresponse.PkValue = PkValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", vresponse);
            }
        }
    }
}
