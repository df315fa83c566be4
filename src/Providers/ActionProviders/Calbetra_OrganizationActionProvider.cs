/*
 * After an organization form is saved, sets that organization's contact name and legal name from
 * the submitted legal name. It first queries for any other organization whose contact name, with
 * spaces removed, equals the legal name with spaces removed. If one exists, the contact name gets
 * "-" plus the CIN from the contact manager appended, so the two names differ. The submitted
 * object and the primary key are then returned as a success response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact;

namespace CALBETRA.Providers.ActionProviders
{

    #region EventAction
    public class Calbetra_OrganizationActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        #region IFormActionProvider Members
        public override bool isOptional => true;

        public string ControllerClass => GetType().AssemblyQualifiedName;

        public string FormActionName => "Calbetra_Organization";

        public string Description => "Calbetra_Organization";

        public UniqueKey UniqueId => Galmelio.Providers.Resources.ActionProviders.Calbetra_Organization;

        #endregion

        public int ActionType => 2;

        /// <summary>
        /// A new list holding a single key is built on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.Calbetra_Organization };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var recordId = providerObject.IdValue;
            dynamic newRecord = providerObject.RequestObject;
            var docs = providerObject.DocParametersList;
            long orgid = providerObject.DefaultPKValue;

            var contactManager = DependencyConfig.Resolve<IContactManager>();
            SelectRequest orgRequest = SelectRequest.FromRequest(request);
            IDictionary<string, object> dict = newRecord;
            var requestObj = dict["RequestObj"] as IDictionary<string, object>;
            var legalname= requestObj["legalname"].ToString();
            // Spaces are removed to match the space-stripped contactname in the query below, and
            // single quotes are doubled so the value fits inside a quoted SQL literal.
            var legalname_trimspaces = legalname.Replace(" ",string.Empty).Replace("'", "''");
            var legalname_escaped = legalname.Replace("'", "''");
            // The current organization is excluded by its default primary key, so its own saved
            // name never counts as a duplicate.
            var sql = "select contactname from galmeliocrm_contacts inner join galmeliocrm_organizations on galmeliocrm_contacts.contactid =galmeliocrm_organizations.organizationid where replace(contactname, ' ', '') = '" + legalname_trimspaces + "' and organizationid!="+orgid+"";
            var dbcontext = DependencyConfig.Resolve<IDbContext>();
            var contact = await dbcontext.GetTableAsync(GetConnectionAsync(request), sql, InstructionType.Query, null);
            string oldcin ="";
            // For example, entering "Acme Corp" while another organization is named "AcmeCorp"
            // stores "Acme Corp-" followed by this organization's CIN.
            if(contact.Rows.Count>0){
                var contactResponse = await contactManager.GetContactByUseridAsync(orgRequest, orgid);
                oldcin = contactResponse.Result.CIN;
                // If CIN is null, the ?. yields null and the concatenation produces the legal name
                // followed by a bare "-".
                string query = "update galmeliocrm_contacts set contactname='" + legalname_escaped+'-'+oldcin?.Replace("'", "''") + "',legalname='" + legalname_escaped + "' where contactid=" + Convert.ToUInt64(requestObj["organizationid"].ToString()) + "";
                await dbcontext.ExecuteAsync(GetConnectionAsync(request), query, InstructionType.Query, null);
            }else{
                string query = "update galmeliocrm_contacts set contactname='" + legalname_escaped + "',legalname='" + legalname_escaped + "' where contactid=" + Convert.ToUInt64(requestObj["organizationid"].ToString()) + "";
                await dbcontext.ExecuteAsync(GetConnectionAsync(request), query, InstructionType.Query, null);
            }

                
            var response = new FormActionResponse();

            // The as cast gives null when RequestObject is not an ExpandoObject.
            response.Obj = newRecord as System.Dynamic.ExpandoObject;
            response.PkValue = orgid;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response);

        }
    }
    #endregion
}
