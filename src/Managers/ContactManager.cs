/*
 * Looks up contacts and SAP CIN codes for the calbetra app through BaseManager's query helpers.
 * SAP CIN lookups read the sprlcrm_contactdetails table in both directions: from a user's
 * organization to its sapcin, and from a sapcin back to its contactid. The autocomplete method
 * builds one option list from consultant contacts, mapping contacts and the caller's own
 * organization. Between these queries it rewrites the filter on the same SelectRequest, so each
 * query sees whatever filter was set last. Several methods carry SelectMethod attributes that give
 * their API and parameter names.
 */
using System;
using Unibase.Platform.Managers;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Core.Helpers;
using Unibase.Core.Helpers.AutoComplete;
using System.Collections.Generic;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Dependency;
using System.Data;
using Unibase.Data.Sql;
using CALBETRA.Infos;
using System.Linq;
using Galmelio.CRM.Orders.Infos;

namespace CALBETRA.Managers
{
    class ContactManager : BaseManager, IContactManager
    {
        [SelectMethod(UniqueName = "galmelio_calbetra_contacts_getsapcin", ApiName = "getsapcin", AppName = "calbetra", Description = "getsapcin", PackageName = "galmelio", ModuleName = "contacts", MethodName = "getsapcin", ParamName1 = "userid")]
        public async Task<string> GetSapCinAsync(SelectRequest srequest, long UserId)
        {
            // The organization-contact manager is resolved from the dependency container on every
            // call.
            var orgcontactmanager = DependencyConfig.Resolve<IOrgContactManager>();

            var orgdata = await orgcontactmanager.GetOrgContactAsync(srequest, UserId);

            DataTable dt = new DataTable();

            // If the user has no org contact, dt stays an empty DataTable and the row-count check
            // below returns null.
            if (orgdata.Result != null)
            {
                var select = new Select("sprlcrm_contactdetails").Columns("sapcin").Where(Exp.Eq("contactid", orgdata.Result.OrgId));

                var parameters = new List<Parameter>();

                // The contactid value appears both in the Where expression and as a named
                // parameter passed to GetDataTableAsync.
                parameters.Add(new Parameter("contactid", orgdata.Result.OrgId));

                dt = await GetDataTableAsync(srequest, select, parameters);

            }
            if (dt == null)
                return null;
            if (dt.Rows.Count != 0)
            {
                // Only the first row is read. A DBNull sapcin becomes an empty string, not null.
                return dt.Rows[0]["sapcin"].ToString();
            }
            return null;

        }

        [SelectMethod(UniqueName = "galmelio_calbetra_contacts_getorgcontacts", ApiName = "getorgcontacts", Description = "getsapcin", AppName = "calbetra", PackageName = "galmelio", ModuleName = "contacts", MethodName = "getorgcontacts", ParamName1 = "orgcontactid")]
        public async Task<SelectResponse<CALBETRA.Infos.OrgContact>> GetOrgContactsAsync(SelectRequest srequest, long orgcontactid)
        {
            Exp exp = srequest.Filter();
            // The filter read from the request is replaced, not combined, so only the OrgContactId
            // equality constrains this single-record query.
            exp = Exp.Eq(CALBETRA.Infos.OrgContact.Property.OrgContactId.ToString(), orgcontactid);
            srequest.Filter(exp);
            var info = await GetSingleAsync<CALBETRA.Infos.OrgContact>(srequest);
            return info;
        }

        /// <summary>
        /// Reverse lookup from a SAP CIN to its contactid, where a result of 0 means no row
        /// matched.
        /// </summary>
        public async Task<long> GetOrganizationBySAPCinAsync(SelectRequest srequest, string SAPCin)
        {
            Select select = new Select("sprlcrm_contactdetails").Columns("contactid").Where(Exp.Eq("sapcin", SAPCin));
            var parameters = new List<Parameter>();
            parameters.Add(new Parameter("sapcin", SAPCin));
            DataTable dt = await GetDataTableAsync(srequest, select, parameters);
            if (dt == null)
                return 0;
            if (dt.Rows.Count != 0)
            {
                return Convert.ToInt64(dt.Rows[0]["contactid"]);
            }
            return 0;

        }

        [SelectMethod(UniqueName = "galmelio_calbetra_contacts_getmappingcontacts", ApiName = "getmappingcontacts", AppName = "calbetra", Description = "getmappingcontacts", PackageName = "galmelio", ModuleName = "contacts", MethodName = "getmappingcontacts", ParamName1 = "term", ParamName2 = "authtoken")]
        public async Task<SelectResponse<List<Option>>> GetMappingContactsAutoCompleteAsync(SelectRequest srequest, string term, string authtoken)
        {
            List<Option> options = new List<Option>();
            List<MappingContact> mappingContacts = new List<MappingContact>();
            bool hasval = false;
            Exp exp = srequest.Filter();

            // The literal string "undefined" is treated like a null or empty term, so no name
            // filter is applied.
            if (!string.IsNullOrEmpty(term) && term != "undefined")
                exp &= Exp.Like(ConsultantContact.Property.ContactName.ToString(), term);
            // Non-admins see only consultant contacts whose RefContactId equals their user id.
            // Admins get every name match.
            if (!srequest.Identity.IsAdmin)
                exp &= Exp.Eq(ConsultantContact.Property.RefContactId.ToString(), srequest.Identity.UserId);


            srequest.Filter(exp);


            var consultantContacts = await GetConsultantContactsAsync(srequest);
            if (consultantContacts.Result.Count > 0)
            {
                // Each option shows the contact name and uses the SapCin, as a string, as its
                // value.
                var cContacts = consultantContacts.Result.Select(obj => new Option(obj.ContactName, obj.SapCin.ToString())).ToList();
                options.AddRange(cContacts);
            }

            if (!srequest.Identity.IsAdmin)
            {

                // The filter restarts from Exp.Empty so the consultant conditions do not carry
                // into the mapping query, which matches on PrimaryContactId instead.
                exp = Exp.Empty;
                if (!string.IsNullOrEmpty(term) && term != "undefined")
                    exp &= Exp.Like(MappingContact.Property.ContactName.ToString(), term);

                exp &= Exp.Eq(MappingContact.Property.PrimaryContactId.ToString(), srequest.Identity.UserId);

                srequest.Filter(exp);

                var mappingContactsResponse = await GetMappingContactsAsync(srequest);
                if (mappingContactsResponse.Result.Count > 0)
                {

                    var mContacts = mappingContactsResponse.Result.Select(obj => new Option(obj.ContactName, obj.SapCin.ToString())).ToList();
                    options.AddRange(mContacts);
                    // hasval records that mapping contacts were found, for the no-data check
                    // below.
                    hasval = true;

                }
            }

            // The caller's own organization is added last. For example, a user named X with sapcin
            // 123 yields text "X(123)" and value "123". Because of the outer null check, the inner
            // conditionals always take their sapCin branch.
            var sapCin = await GetSapCinAsync(srequest, srequest.Identity.UserId);
            if (sapCin != null)
                options.Add(new Option(sapCin != null ? srequest.Identity.Name + "(" + sapCin + ")" : srequest.Identity.Name, sapCin != null ? sapCin : "default"));

            // The placeholder option with value "0" is added only when both contact lists are
            // empty and sapCin is null or empty.
            if (consultantContacts.Result.Count == 0 && !hasval && string.IsNullOrEmpty(sapCin))
                options.Add(new Option("No Data found", "0"));

            // TotalRecords counts the combined options, including the placeholder when present.
            var response = new SelectResponse<List<Option>>
            {
                Result = options,
                TotalRecords = options.Count
            };
            return response;



        }

        /// <summary>
        /// Returns every MappingContact matching whatever filter is currently set on srequest.
        /// </summary>
        public async Task<SelectResponse<List<MappingContact>>> GetMappingContactsAsync(SelectRequest srequest)
        {
            return await GetListAsync<MappingContact>(srequest);

        }
        public async Task<SelectResponse<List<ConsultantContact>>> GetConsultantContactsAsync(SelectRequest srequest)
        {
            return await GetListAsync<ConsultantContact>(srequest);

        }

        public async Task<SelectResponse<Organization>> GetCalbetraOrgByIdAsync(SelectRequest srequest, long OrgId)
        {
            Exp exp = srequest.Filter();
            // As with OrgContactId above, the request's filter is overwritten by the
            // OrganizationId equality.
            exp = Exp.Eq(Organization.Property.OrganizationId.ToString(), OrgId);
            srequest.Filter(exp);
            var info = await GetSingleAsync<Organization>(srequest);
            return info;
        }
    }
}
