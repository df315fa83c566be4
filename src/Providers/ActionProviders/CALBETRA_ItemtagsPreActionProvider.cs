/*
 * Prepares an item-tags form request before it is saved. When the request's tagname is not "0", it
 * finds groupwise tags whose refid matches a contact's contactid, where that contact's sapcin
 * equals the incoming refid. It then overwrites refid and groupwisetagid in the request with the
 * first match. If nothing matches it returns an error; otherwise it returns the request object
 * with the action's default primary key.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace CALBETRA.Providers.ActionProviders
{
    public class CALBETRA_ItemtagsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName
        {
            get { return "UpdateCalbetra_ItemTags"; }
        }

        public string Description { get { return "Calbetra_ItemTags PreActionProvider"; } }

        public UniqueKey UniqueId { get { return Galmelio.CRM.Actions.Calbetra_ItemTagsPreAction; } }

        public int ActionType { get { return 1; } }

        /// <summary>
        /// The action is registered for the Customers app key only.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey> { Galmelio.CRM.Actions.Customers }; } }


        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docParams = providerObject.DocParametersList;
            var actionPKValue = providerObject.DefaultPKValue;
            // This is the same object as requestObject, so field writes below change the object
            // that is returned.
            IDictionary<string, dynamic> dynObj = requestObject;
            var selectRequest = SelectRequest.FromRequest(request);

            //Database Query Execution...
            var dbContext = DependencyConfig.Resolve<IDbContext>();

            //return object
            var retActionRes = new FormActionResponse();
            // A tagname of "0" skips the lookup and passes the request through untouched.
            if (dynObj["tagname"].ToString() != "0")
            {
                // On entry refid carries the value compared with sapcin; on success it is replaced
                // by the contact id from the join.
                var refid = dynObj["refid"].ToString();
                var getSap = new Select("unibasecmn_groupwisetags").Columns("groupwisetagid,refid")
                     .InnerJoin("sprlcrm_contactdetails", Exp.EqColumns("unibasecmn_groupwisetags.refid",
                     "sprlcrm_contactdetails.contactid")).Where("sapcin", refid);
                var sql = getSap.ToString();
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("@sapcin", refid));
                var res = await GetDataTableAsync(selectRequest, sql, parameters);
                // When several tags match, only the first row is used and the rest are ignored.
                if (res.Rows.Count > 0)
                {
                    dynObj["refid"] = res.Rows[0]["refid"];
                    dynObj["groupwisetagid"] = res.Rows[0]["groupwisetagid"];

                    retActionRes.Obj = dynObj as ExpandoObject;
                    retActionRes.PkValue = actionPKValue;
                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", retActionRes);
                }
                else
                {
                    // No match means no refid or groupwisetagid can be set, so the action fails
                    // instead of returning the unchanged request.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "SapCode Or Lob Of Customer Not found");
                }
            }

            retActionRes.Obj = dynObj as ExpandoObject;
            retActionRes.PkValue = actionPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", retActionRes);
        }
    }
}
