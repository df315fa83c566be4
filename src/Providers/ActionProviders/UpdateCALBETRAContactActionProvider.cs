/*
 * Updates a contact row's name fields from submitted form data, then returns the request object
 * untouched. ExecuteAsync reads the form fields by name and builds one UPDATE on
 * galmeliocrm_contacts, keyed by organizationid. It runs that statement through the resolved
 * IDbContext and wraps the object and default key in a success response.
 */
using Galmelio.CRM;
using System.Collections.Generic;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Dependency;
using Unibase.Data;
using System;
using Unibase.Data.Enums;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using System.Dynamic;
using Unibase.Platform.Enums;
using Unibase.Platform.Forms.Requests;
using System.ComponentModel.DataAnnotations;

namespace CALBETRA.Providers.ActionProviders
{
    public class UpdateCALBETRAContactActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public override bool isOptional { get => true; }

        public string ControllerClass => this.GetType().AssemblyQualifiedName;
        public string FormActionName => "UpdateCalbetraContacts";
        public string Description => "Calbetra Contacts PreActionProvider";
        public UniqueKey UniqueId => Actions.CalbetraContactsPreAction;
        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;

            var obj = providerObject.RequestObject;

            var docParams = providerObject.DocParametersList;

            var defaultPkValue = providerObject.DefaultPKValue;

            // Viewing the object as a dictionary allows ContainsKey tests and lookups by name.
            // Both branches read orgname and organizationid, so if either is missing the indexer
            // throws.
            IDictionary<string, dynamic> req = obj;


            var queryReq = SelectRequest.FromRequest(request);

            var _dbContext = DependencyConfig.Resolve<IDbContext>();


            // When chanedcustomername is present, it becomes contactname and orgname becomes
            // legalname; otherwise orgname fills both columns.
            if (req.ContainsKey("chanedcustomername"))
            {
                // Convert.ToUInt64 throws on a non-numeric or negative id before any SQL runs, so
                // only digits reach the WHERE clause; for example "42" gives contactid=42.
                var query = "update galmeliocrm_contacts set contactname='" + EscapeSql(req["chanedcustomername"].ToString()) + "',legalname='" + EscapeSql(req["orgname"].ToString()) + "' where contactid=" + Convert.ToUInt64(req["organizationid"].ToString()) + "";
                await _dbContext.ExecuteAsync(GetConnectionAsync(request), query, InstructionType.TQuery, null);
            }
            else
            {
                var query = "update galmeliocrm_contacts set contactname='" + EscapeSql(req["orgname"].ToString()) + "',legalname='" + EscapeSql(req["orgname"].ToString()) + "' where contactid=" + Convert.ToUInt64(req["organizationid"].ToString()) + "";
                await _dbContext.ExecuteAsync(GetConnectionAsync(request), query, InstructionType.TQuery, null);
            }


            var response = new FormActionResponse();
            // The as cast gives null if the request object is not an ExpandoObject.
            response.Obj = obj as ExpandoObject;
            response.PkValue = defaultPkValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", response);
        }
        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>() { Actions.Customers }; }
        }

        /// <summary>
        /// Doubles each single quote, which is how SQL writes a literal quote inside a string, so
        /// it's becomes it''s; a null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
