/*
 * Runs as a form action on customer forms. When the submitted form data carries a changed customer
 * name, it rewrites the matching contact row's contact name and legal name in the database. It
 * then returns the submitted data and the default key as a success response.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM;
using Galmelio.Paybacks;
using Galmelio.Transact;
using CALBETRA.Apps;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Models.DataViews;
using Unibase.Dependency;
using Unibase.Platform.Core.Data.Models.DataViews;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Objects.Apps.Models.PlatformObjects;
using static System.Security.Cryptography.ECCurve;

namespace CALBETRA.Providers.ActionProviders
{
    public class CALBETRAActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public override bool isOptional => true;

        public string ControllerClass => this.GetType().AssemblyQualifiedName;
        public string FormActionName => "UpdateCalbetra";
        public string Description => "Calbetra PreActionProvider";
        public UniqueKey UniqueId => Actions.SprlcPreAction;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            var expandoObj = providerObject.RequestObject;
            var docParamList = providerObject.DocParametersList;
            var outPk = providerObject.DefaultPKValue;

            #region update contactsname and organizationname
            var expandoDict = expandoObj as IDictionary<string, object>;
            var selectRequest = SelectRequest.FromRequest(request);
            var dbContext = DependencyConfig.Resolve<IDbContext>();
            // The update runs only when this key is present; otherwise the data passes through
            // untouched.
            if (expandoDict.ContainsKey("chanedcustomername"))
            {
                // Single quotes in both names are doubled so they stay inside the SQL literals.
                // The orgname and organizationid keys must also be present, and organizationid
                // must parse as an unsigned 64-bit number: "42" gives contactid=42, while "-1" or
                // "abc" throws before any SQL runs.
                string sql =$"update galmeliocrm_contacts set contactname='{expandoDict["chanedcustomername"].ToString().Replace("'", "''")}'," +
                     $"legalname='{expandoDict["orgname"].ToString().Replace("'", "''")}' where contactid="+
                     Convert.ToUInt64(expandoDict["organizationid"].ToString()).ToString();

                await dbContext.ExecuteAsync(GetConnectionAsync(request), sql, InstructionType.Sql);
            }

            #endregion

            // The response echoes the submitted object and the provider's default key whether or
            // not the update ran.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", new FormActionResponse { Obj = expandoObj as ExpandoObject, PkValue = outPk });
        }

        /// <summary>
        /// Limits this provider to the Customers app key.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.Customers };
    }
}
