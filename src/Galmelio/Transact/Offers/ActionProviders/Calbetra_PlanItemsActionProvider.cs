/*
 * Adds items to a plan from tags. ExecuteAsync reads the tag lists and the isparenttag flag from
 * the nested RequestObj, and the plan id from the galmeliotransact_plans doc parameter. When
 * isparenttag is true, each parent tag id is expanded by SQL into child tags that are not parents
 * of other tags, and the items of each child in the items tag category are collected. Otherwise
 * the listed item tag ids are used directly. Each item not yet on the plan is inserted into
 * galmeliotransact_planitems, and the incoming request object is returned with the default primary
 * key.
 */
using Galmelio.Providers;
using Galmelio.Transact.Offers.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Security;
using Unibase.Security.Principal;

namespace Galmelio.Transact.Offers.ActionProviders
{
    public class Calbetra_PlanItemsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.Offers.Calbetra_PlanItemsActionProvider";
        public string FormActionName => "Calbetra_PlanItems";
        public string Description => "Calbetra_PlanItems ActionProvider";
        public UniqueKey UniqueId => Resources.ActionProviders.Calbetra_PlanItems;
        public int ActionType => 2;
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>();
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj;
            // The cast requires RequestObject to carry a DocParameters list; a missing key or
            // another type throws before any work is done.
            List<DocParameter> docParameters = (List<DocParameter>)dictObj["DocParameters"];
            ConnectionInfo connection = GetConnection(request);

            SelectRequest SRequest = SelectRequest.FromRequest(request);
           
            ExpandoObject requestobj = (ExpandoObject)dictObj["RequestObj"];
            IDictionary<string, object> req = requestobj;
            // offerid is required: a missing key throws from the dictionary indexer, and a null
            // value throws on ToString.
            string data = req["offerid"].ToString();
            long offerid = Convert.ToInt64(data);
            // The tag fields use ?. so a null value becomes a null string and skips its branch,
            // but a missing key still throws from the indexer.
            string ItemIncludedTags = req["itemincludedtags"]?.ToString();
            string ExcludedTags = req["itemexcludedtags"]?.ToString();
            string ParentIncludedTags = req["parentincludedtags"]?.ToString();
            string ParentTag = req["isparenttag"]?.ToString();
            // Convert.ToBoolean(null) gives false, so a null isparenttag selects the item-tag
            // branch; any text other than true or false (in any case) throws FormatException.
            bool isparenttag = Convert.ToBoolean(ParentTag);
            // A galmeliotransact_plans doc parameter with a planid is required; without one the
            // property access below throws.
            var planinfo = docParameters.Find(x => x.DocType == "galmeliotransact_plans");
            var docparamobj = planinfo.Parameters;
            IDictionary<string, object> dict = docparamobj;
            long planId = Convert.ToInt64(dict["planid"]);
            if (isparenttag == true)
            {
                if (ParentIncludedTags != null)
                {
                    // Outer pipes are trimmed, so "|12|15|" becomes "12|15" and splits into 12 and
                    // 15. A value made only of pipes trims to "" and is skipped. An empty inner
                    // segment, as in "12||15", throws in Convert.ToInt64.
                    ParentIncludedTags = ParentIncludedTags.Trim('|');
                    if (ParentIncludedTags != "" && ParentIncludedTags != "|")
                    {
                        var Tags = ParentIncludedTags.Trim('|').Split('|');
                        foreach (var Tag in Tags)
                        {
                            long parentTagId = Convert.ToInt64(Tag);
                            // Picks tags linked to the parent through UnibaseCmn_TagParents. The
                            // left join with the null check keeps only tags that are not the
                            // parent of any other tag, ordered newest tag id first.
                            string sql = "select * from unibasecmn_tags t join UnibaseCmn_TagParents tp on tp.tagid = t.tagid left join UnibaseCmn_Tags p on t.tagid = p.parentid where p.parentid is null and tp.parentid = " + parentTagId + " order by t.tagid desc";
                            Select selectquery = new Select().
                         FromQuery(sql).AllColumns();
                            DataTable dt = await GetDataTableAsync(SRequest, sql);
                            if (dt.Rows.Count > 0)
                            {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    long childtagid = Convert.ToInt64(dt.Rows[i]["tagid"]);


                                    var tagManager = DependencyConfig.Resolve<ITagManager>();
                                    var _offerManager = DependencyConfig.Resolve<IOfferManager>();
                                    // The items tag category is looked up by its fixed key for
                                    // every child tag; if it is not found, that child adds
                                    // nothing.
                                    var tagCategory = await tagManager.GetTagCategoryAsync(SRequest, "Galmelio_Extensions_Transact_Transact_TagCategory_Items");
                                    if (tagCategory.Result != null)
                                    {
                                        // Items are limited to this child tag and the items
                                        // category, and each item's RefId is the item id stored on
                                        // the plan.
                                        var tagItems = await tagManager.GetTagItemsAsync(SRequest, childtagid, tagCategory.Result.TagCategoryId);
                                        foreach (TagItem tagItem in tagItems.Result)
                                        {
                                            // A null result means the item is not on the plan yet,
                                            // so an item already on the plan is left as it is.
                                            var response = await _offerManager.GetPlanItemAsync(SRequest, planId, tagItem.RefId);
                                            if (response.Result == null)
                                            {
                                                #region "..Add item to plan.."
                                                bool isNewEntity = true;
                                                // Marks the row as new, with planitemid as the
                                                // identity key of galmeliotransact_planitems. The
                                                // __IsNewEntity and __Id entries repeat this in the
                                                // parameter set.
                                                EntityOptions options = new EntityOptions()
                                                {
                                                    Id = 0,
                                                    IsIdentity = true,
                                                    IsNewEntity = isNewEntity,
                                                    TableName = "galmeliotransact_planitems",
                                                    PkColumn = "planitemid",
                                                    IsExcludeFromAudit = false
                                                };

                                                Dictionary<string, object> parameters = new Dictionary<string, object>();
                                                if (isNewEntity)
                                                {
                                                    parameters.Add("__IsNewEntity", isNewEntity);
                                                    parameters.Add("__Id", 0);
                                                }
                                                // Each new plan item row gets status 1, the plan id
                                                // and the item's RefId.
                                                parameters.Add("statusid", 1);

                                                parameters.Add("planid", planId);
                                                parameters.Add("itemid", tagItem.RefId);
                                                
                                                // The save goes through the original ActionRequest,
                                                // while the lookups use the SelectRequest built from
                                                // it.
                                                var result = await _repository.SaveAsync(request, options, parameters);
                                                #endregion
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (ItemIncludedTags != null)
                {
                    // Same trimming as in the parent branch: outer pipes go, an all-pipe value is
                    // skipped, and each segment must parse as a long.
                    ItemIncludedTags = ItemIncludedTags.Trim('|');
                    if (ItemIncludedTags != "" && ItemIncludedTags != "|")
                    {
                        var tags = ItemIncludedTags.Trim('|').Split('|');
                        var tagManager = DependencyConfig.Resolve<ITagManager>();
                        var _offerManager = DependencyConfig.Resolve<IOfferManager>();
                        var identity = new AppIdentity("", 0);
                        // This branch builds its own SelectRequest from the request's transaction
                        // and identity and uses it for the category, tag-item and plan-item
                        // lookups.
                        var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                        // The category is resolved once for all tags here; if it is missing, no
                        // tag id is parsed and nothing is added.
                        var tagCategory = await tagManager.GetTagCategoryAsync(srequest, "Galmelio_Extensions_Transact_Transact_TagCategory_Items");
                        if (tagCategory.Result != null)
                        {
                            foreach (var tagid in tags)
                            {
                                long id = Convert.ToInt64(tagid);
                                
                                var tagItems = await tagManager.GetTagItemsAsync(srequest, id, tagCategory.Result.TagCategoryId);
                                foreach (TagItem tagItem in tagItems.Result)
                                {
                                    // The plan-item check is the same as in the parent branch, so
                                    // an item found under several tags is skipped once it is
                                    // already on the plan.
                                    var response = await _offerManager.GetPlanItemAsync(srequest, planId, tagItem.RefId);
                                    if (response.Result == null)
                                    {
                                        #region "..Add item to plan.."
                                        bool isNewEntity = true;
                                        EntityOptions options = new EntityOptions()
                                        {
                                            Id = 0,
                                            IsIdentity = true,
                                            IsNewEntity = isNewEntity,
                                            TableName = "galmeliotransact_planitems",
                                            PkColumn = "planitemid",
                                            IsExcludeFromAudit = false
                                        };

                                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                                        if (isNewEntity)
                                        {
                                            parameters.Add("__IsNewEntity", isNewEntity);
                                            parameters.Add("__Id", 0);
                                        }
                                        parameters.Add("statusid", 1);

                                        parameters.Add("planid", planId);
                                        parameters.Add("itemid", tagItem.RefId);
                                        // As in the parent branch, the insert uses the
                                        // ActionRequest rather than the branch's SelectRequest.
                                        var result = await _repository.SaveAsync(request, options, parameters);
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #region "..Respond.."
            FormActionResponse res = new FormActionResponse();
            // The whole incoming request object is returned, not the nested RequestObj, together
            // with the caller's default primary key; the response does not report how many items
            // were added.
            res.Obj = dictObj as ExpandoObject;
            res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", res);
            #endregion
        }
    }
}
