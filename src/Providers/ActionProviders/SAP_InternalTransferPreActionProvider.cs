/*
 * Turns an incoming internal-transfer form payload into a delivery-challan record before the form
 * saves it. Integration requests flagged as transfers go through the heaviest path. Their keys are
 * lowercased and a blank record is seeded from every property of a new Dc. Then existing challans
 * are looked up by reference number, to void them on cancellation or to reject duplicates. The
 * source and destination portal codes are resolved to branches, each transfer line is mapped to an
 * item with pack and piece counts, and a numbering series is picked. Other requests either pass
 * through unchanged or only have their dctypeid and istransfer adjusted from transfertype.
 */
using Unibase.Platform.Forms.Providers;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using System;
using System.Collections.Generic;
using Unibase.Platform.Keys;
using Galmelio.Transact;
using Galmelio.CRM.Companies.Managers;
using Unibase.Dependency;
using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Automation.Managers;
using Unibase.Core.Helpers;
using Unibase.Platform.Apps.Managers;
using System.Linq;
using Unibase.Platform.Apps.Requests;

namespace CALBETRA.Providers.ActionProviders
{
    /// <summary>
    /// Form pre-action provider bound to the SAP internal transfer action; the platform reads the
    /// properties below to register it and calls ExecuteAsync with the submitted form object.
    /// </summary>
    public class SAP_InternalTransferPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "CALBETRA.Providers.ActionProviders.SAP_InternalTransferPreActionProvider,CALBETRA";
        public string FormActionName => "SAP Internal Transfer Pre Action Provider";
        public string Description => "SAP_PurchaseOrderPreActionProvider";
        public UniqueKey UniqueId => Galmelio.Providers.Resources.ActionProviders.SAP_InternalTransfer;
        public int ActionType => 1;
        /// <summary>
        /// Builds a new single-entry list on every read, so callers cannot change the registered
        /// app list through it.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Galmelio.Transact.Actions.SAP_InternalTransfer };


        /// <summary>
        /// Returns success with the object the form should continue with, or an error response that
        /// stops the action; every lookup below shares the one SelectRequest built from the
        /// incoming request.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var item = providerObject.RequestObject;
            var defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest selectRequest = SelectRequest.FromRequest(request);

            // The request object is an ExpandoObject, so this dictionary view reads and writes the
            // same underlying members.
            IDictionary<string, object> expandoItem = item;

            // Only the presence of the isintegration key is checked, not its value; an integration
            // request without a true istransfer falls through and is returned unchanged.
            if (expandoItem.ContainsKey("isintegration"))
            {
                // istransfer is converted through its string form, so "True" or "false" work,
                // while a non-boolean string makes Convert.ToBoolean throw FormatException.
                if (expandoItem.ContainsKey("istransfer") && Convert.ToBoolean(expandoItem["istransfer"].ToString()))
                {
                    // Copies the payload with lowercased keys so the lookups below match whatever
                    // casing the sender used; two keys differing only in case would make the
                    // second Add throw, because the key already exists.
                    IDictionary<string, dynamic> requestItem = new ExpandoObject();
                    foreach (var value in expandoItem)
                    {
                        string key = value.Key;
                        var properties = value.Value;
                        requestItem.Add(key.ToLower(), properties);
                    }

                    IDictionary<string, object> newItem = new ExpandoObject();

                    var companyManager = DependencyConfig.Resolve<ICompanyManager>();
                    var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                    var itemManager = DependencyConfig.Resolve<IItemManager>();
                    var ruleManager = DependencyConfig.Resolve<IRuleManager>();
                    var dcManager = DependencyConfig.Resolve<IDcManager>();
                    var appManager = DependencyConfig.Resolve<IAppManager>();
                    var stageManager = DependencyConfig.Resolve<IStageManager>();

                    // Seeds the outgoing record with every public property of a freshly
                    // constructed Dc under lowercase names, so the form receives a complete record
                    // with default values; the assignments that follow overwrite individual
                    // entries.
                    var dc = new Galmelio.Transact.Inventory.Infos.Dc();
                    var dcProperties = typeof(Galmelio.Transact.Inventory.Infos.Dc).GetProperties();

                    foreach (var property in dcProperties)
                    {
                        var value = property.GetValue(dc);
                        newItem.Add(property.Name.ToLower(), value);
                    }

                    // Formatting to yyyy-MM-dd and parsing back strips the time of day, leaving
                    // today's UTC date at midnight.
                    newItem["refdate"] = Convert.ToDateTime(DateTime.UtcNow.ToString("yyyy-MM-dd"));
                    newItem["dctypeid"] = 2;
                    newItem["istransfer"] = true;
                    long addressId = 0;
                    long lobId = 0;
                    long branchId = 0;
                    string purchaseTransferNo = "";
                    // The key is read as spelled here, "trasferdate"; when it is absent dcdate
                    // keeps the Dc default, and when present it is stored as a string.
                    if (requestItem.ContainsKey("trasferdate"))
                        newItem["dcdate"] = requestItem["trasferdate"].ToString();

                    var cancelled = false;

                    if (requestItem.ContainsKey("cancelled"))
                        cancelled = Convert.ToBoolean(requestItem["cancelled"].ToString());

                    // With a sales transfer number there are four outcomes. Cancelled and no
                    // challan found gives a 417 error. Cancelled and found moves that challan to
                    // its Void stage. Not cancelled and found is rejected as a duplicate. Not
                    // cancelled and not found continues with the number stored as refno.
                    if (requestItem.ContainsKey("salestransferno"))
                    {
                        dynamic refNo = requestItem["salestransferno"].ToString();
                        // Sales references are looked up with 2 as the last argument, the same
                        // value written to dctypeid above; the purchase lookup below passes 1.
                        var salesDcResponse = await dcManager.GetDcByRefNoAsync(selectRequest, refNo, 2);
                        if (salesDcResponse.Result == null && cancelled == true)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Dc is not generated yet with RefNo: " + refNo + " ");
                        }
                        else if (cancelled == true)
                        {
                            SelectResponse<List<Stage>> stages = await stageManager.GetStagesAsync(selectRequest, salesDcResponse.Result.DcInstallAppId);
                            // Takes the first stage named exactly "Void" in the challan's
                            // installed app as the target stage.
                            List<long> inActiveStageId = stages.Result.Where(x => x.StageName == "Void").Select(x => x.StageId).ToList();

                            // ChangeStage carries the challan's VersionGuid and current StageId
                            // along with the target stage, so the stage manager can match the move
                            // against the record's current state.
                            var changeStage = new ChangeStage();
                            changeStage.VersionGuid = salesDcResponse.Result.VersionGuid;
                            changeStage.StageId = inActiveStageId[0];
                            changeStage.InstalledAppId = salesDcResponse.Result.DcInstallAppId;
                            changeStage.OldStageId = salesDcResponse.Result.StageId;

                            var changeStageResult = await stageManager.ChangeStageAsync(request, changeStage);
                            if (changeStageResult.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", changeStageResult.Message.ToString());
                            }
                        }
                        else if (salesDcResponse.Result != null)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Sales Transfer already Exist  (" + refNo + ")");
                        }
                        // Reached only when not cancelled, or after a successful void; a cancelled
                        // request returns before this value is used.
                        newItem["refno"] = requestItem["salestransferno"].ToString();
                    }

                    if (requestItem.ContainsKey("purchasetransferno"))
                    {
                        var refNo = requestItem["purchasetransferno"].ToString();
                        var purchaseDcResponse = await dcManager.GetDcByRefNoAsync(selectRequest, refNo, 1);

                        // Unlike the sales branch, a missing purchase challan on cancellation is
                        // not an error, and a non-cancelled request is not checked for an existing
                        // purchase challan.
                        if (cancelled == true && purchaseDcResponse.Result != null)
                        {
                            SelectResponse<List<Stage>> stages = await stageManager.GetStagesAsync(selectRequest, purchaseDcResponse.Result.DcInstallAppId);
                            List<long> inActiveStageId = stages.Result.Where(x => x.StageName == "Void").Select(x => x.StageId).ToList();

                            var changeStage = new ChangeStage();
                            changeStage.VersionGuid = purchaseDcResponse.Result.VersionGuid;
                            changeStage.StageId = inActiveStageId[0];
                            changeStage.InstalledAppId = purchaseDcResponse.Result.DcInstallAppId;
                            changeStage.OldStageId = purchaseDcResponse.Result.StageId;

                            var changeStageResult = await stageManager.ChangeStageAsync(request, changeStage);
                            if (changeStageResult.Status == ResponseStatus.Error)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "purchase Transfer not cancelled  (" + refNo + ")");
                            }
                        }
                        newItem["purchaserefno"] = requestItem["purchasetransferno"].ToString();
                        // Kept in a local so every transfer line below can carry the purchase
                        // transfer number.
                        purchaseTransferNo = refNo;
                    }


                    // A cancellation ends here after any voiding, returning success with a null
                    // object so no new record is built; because of this the portal and item checks
                    // below apply only to new transfers.
                    if (cancelled == true)
                    {
                        FormActionResponse response = new FormActionResponse();
                        response.Obj = null;
                        response.PkValue = defaultPKValue;

                        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response);
                    }

                    // The source portal is mandatory; its branch id becomes both ship-from and
                    // bill-from address and is later used for the series lookup.
                    if (requestItem.ContainsKey("sourceportalcode"))
                    {
                        string portalCode = requestItem["sourceportalcode"].ToString();
                        // The first character of the supplied code is dropped before the branch
                        // lookup, so "X123" is looked up as "123"; an empty code makes Substring
                        // throw.
                        portalCode = portalCode.Substring(1);
                        var sourceportalbranch = await companyManager.GetBranchbyCodeAsync(selectRequest, portalCode);
                        if (sourceportalbranch.Result != null)
                        {
                            addressId = sourceportalbranch.Result.BranchId;
                            newItem["shipfromaddressid"] = addressId;
                            newItem["billfromaddressid"] = addressId;
                            // This companyid is overwritten when the destination branch resolves
                            // below, so the record ends up with the destination's company.
                            newItem["companyid"] = sourceportalbranch.Result.CompanyId;
                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Source Portal " + portalCode + " Not Found");
                        }
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Source Portal is Mandatory");
                    }


                    // The destination portal is also mandatory and resolves the same way, filling
                    // the ship-to and bill-to addresses.
                    if (requestItem.ContainsKey("destinationportalcode"))
                    {
                        string portalCode = requestItem["destinationportalcode"].ToString();
                        portalCode = portalCode.Substring(1);
                        var destinationportalbranch = await companyManager.GetBranchbyCodeAsync(selectRequest, portalCode);
                        if (destinationportalbranch.Result != null)
                        {
                            newItem["shiptoaddressid"] = destinationportalbranch.Result.BranchId;
                            newItem["billtoaddressid"] = destinationportalbranch.Result.BranchId;
                            newItem["companyid"] = destinationportalbranch.Result.CompanyId;
                            branchId = destinationportalbranch.Result.BranchId;
                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Destination Portal " + portalCode + " Not Found");
                        }
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Destination Portal is Mandatory");
                    }

                    // transferitems arrives as a JSON string of objects; each object's keys are
                    // lowercased the same way as the top-level payload before being read.
                    if (requestItem.ContainsKey("trasferitems"))
                    {
                        var itemObjects = requestItem["trasferitems"].ToString();
                        var propertylist = JsonHelper.DeserializeJson(itemObjects, typeof(List<ExpandoObject>));
                        int count = 0;


                        List<Galmelio.Transact.Inventory.Requests.DcItem> list = new List<Galmelio.Transact.Inventory.Requests.DcItem>();
                        foreach (var value in propertylist)
                        {
                            Galmelio.Transact.Inventory.Requests.DcItem dcItem = new Galmelio.Transact.Inventory.Requests.DcItem();
                            IDictionary<string, object> itemproperty = new ExpandoObject();
                            var sourceItem = value as IDictionary<string, object>;
                            foreach (var value1 in sourceItem)
                            {
                                string key = value1.Key;
                                var properties = value1.Value;
                                itemproperty.Add(key.ToLower(), properties);
                            }
                            // Entries without productcode are skipped without error and do not
                            // count towards the LOB check.
                            if (itemproperty.ContainsKey("productcode"))
                            {
                                string productcode = itemproperty["productcode"].ToString();
                                var selectresponseObject = await itemManager.GetItemBySKUAsync(selectRequest, productcode);
                                if (selectresponseObject.Result != null)
                                {
                                    // Zero pack counts or sizes are replaced by 1 on the loaded
                                    // item so the divisions below never divide by zero; a product
                                    // with both at zero is treated as single pieces.
                                    if (selectresponseObject.Result.PackCount == 0)
                                    {
                                        selectresponseObject.Result.PackCount = 1;
                                    }
                                    if (selectresponseObject.Result.PackSize == 0)
                                    {
                                        selectresponseObject.Result.PackSize = 1;
                                    }
                                    // The first matched item sets lobId, and every later item must
                                    // share it, so a transfer can only contain one line of
                                    // business.
                                    if (count > 0)
                                    {
                                        if (lobId != selectresponseObject.Result.LobId)
                                        {
                                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Items are from multiple Lobs");
                                        }
                                    }

                                    lobId = selectresponseObject.Result.LobId;
                                    // With no matched items lobid keeps its Dc default and lobId
                                    // stays 0 for the series lookup.
                                    newItem["lobid"] = lobId;
                                    // A line without quantity is still added, but only with a new
                                    // DcItem's defaults, without even the ItemId.
                                    if (itemproperty.ContainsKey("quantity"))
                                    {
                                        var quantity = Convert.ToDecimal((itemproperty["quantity"].ToString()));
                                        // Whole packs are the quantity divided by units per pack,
                                        // truncated by the int cast: quantity 25 with PackCount 2
                                        // and PackSize 5 gives 25 / 10 = 2.5, so 2 packs.
                                        dcItem.Packs = (decimal)(int)(quantity / (selectresponseObject.Result.PackCount * selectresponseObject.Result.PackSize));
                                        // Pieces are the leftover quantity divided by PackSize,
                                        // rounded with the default banker's rounding: for 25, 2
                                        // and 5 the remainder is 25 - 20 = 5, so 5 / 5 = 1 piece;
                                        // a value of exactly 2.5 would round to 2.
                                        dcItem.Pieces = (decimal)(int)Math.Round(((quantity - (dcItem.Packs * selectresponseObject.Result.PackCount * selectresponseObject.Result.PackSize)) / selectresponseObject.Result.PackSize), 0);
                                        // Quantity and DeliveredQty both keep the full requested
                                        // amount, independent of the pack split; the flags below
                                        // mark a direct challan with no order link and automatic
                                        // MRP allocation.
                                        dcItem.Quantity = quantity;
                                        dcItem.DeliveredQty = quantity;
                                        dcItem.OrderItemId = 0;
                                        dcItem.OrderId = 0;
                                        dcItem.DamagedQty = 0;
                                        dcItem.ExchangeDC = false;
                                        dcItem.MrpId = 0;
                                        dcItem.Mrp = 0;
                                        dcItem.IsFlexibleQty = true;
                                        dcItem.IsDirectDc = true;
                                        dcItem.AutoMRPAllocation = true;
                                        dcItem.BatchId = 0;
                                        dcItem.PurchaseTransferNo = purchaseTransferNo;
                                        dcItem.ItemId = selectresponseObject.Result.ItemId;
                                    }

                                    list.Add(dcItem);
                                    count++;
                                }
                                else
                                {
                                    // Any unknown SKU aborts the whole request, discarding lines
                                    // already mapped.
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Item with SKU " + productcode + " not found");
                                }
                            }
                        }

                        // The lines are stored as a JSON string under "DcItem", the only
                        // mixed-case key written to the record.
                        newItem["DcItem"] = System.Text.Json.JsonSerializer.Serialize(list);
                        newItem["dcitemid"] = 0;
                    }
                    // The challan app is found by its installed code name; if it is not installed,
                    // seriesid keeps the Dc default.
                    string installedAppCodeName = "Galmelio_Extension_Transact_DC_App_DC";
                    var installedAppResponse = await appManager.GetInstalledAppAsync(selectRequest, installedAppCodeName);
                    if (installedAppResponse.Result != null)
                    {
                        var installedAppId = installedAppResponse.Result.InstalledAppId;
                        // Get Series
                        var seriessetting = await ruleManager.GetSeriesSettingsAsync(selectRequest, lobId, addressId, installedAppId);
                        if (seriessetting.Result != null)
                        {
                            if (seriessetting.Result.Count != 0)
                            {
                                var seriesId = seriessetting.Result[0].SeriesId;
                                newItem["seriesid"] = seriesId;
                            }
                            else
                            {
                                //Get Default Series
                                var defaultSeriesResponse = await seriesManager.GetActiveSeriesAsync(selectRequest, installedAppId);
                                var defaultseriesId = defaultSeriesResponse.Result.SeriesId;
                                newItem["seriesid"] = defaultseriesId;
                            }
                        }
                    }

                    FormActionResponse response1 = new FormActionResponse();
                    // The dictionary was created as an ExpandoObject, so this cast yields the same
                    // object filled in above.
                    response1.Obj = newItem as ExpandoObject;
                    response1.PkValue = defaultPKValue;

                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response1);
                }

                // Integration request that is not a transfer: returned as received, with the
                // original key casing.
                FormActionResponse response2 = new FormActionResponse();
                response2.Obj = expandoItem as ExpandoObject;
                response2.PkValue = defaultPKValue;

                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response2);
            }

            // Non-integration path: transfertype 1 or 2 is copied to dctypeid, and any non-zero
            // value clears istransfer; 0 or a missing key leaves the object untouched, and a
            // non-numeric value makes Convert.ToInt32 throw.
            if (expandoItem.ContainsKey("transfertype"))
            {
                dynamic type = Convert.ToInt32(expandoItem["transfertype"].ToString());
                if (type != 0)
                {
                    if (type == 1)
                        expandoItem["dctypeid"] = 1;
                    else if (type == 2)
                        expandoItem["dctypeid"] = 2;

                    expandoItem["istransfer"] = false;
                }
            }

            // Returns the possibly adjusted form object with the default primary key value.
            FormActionResponse response3 = new FormActionResponse();
            response3.Obj = expandoItem as ExpandoObject;
            response3.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", response3);
        }

    }
}
