/*
 * Records whether a serial-numbered stock item was gifted, on the loyalty audit that links the
 * item to a contact. ExecuteAsync reads four inputs from the request object. It finds the stock by
 * serial number, the organization by SAP CIN, and then the audit for that contact and stock. It
 * then updates the audit's gifted fields along with who changed it and when. A failed lookup or
 * update returns an error response with code "1". Otherwise the request object is sent back with
 * the default primary key value.
 */
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using System;
using System.Collections.Generic;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Platform.Keys;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Data;
using Galmelio.Paybacks.Infos;
using Galmelio.Paybacks.Managers;
using System.Dynamic;
using static Galmelio.Paybacks.Actions;
using static Galmelio.Paybacks.Indexes;
using static Galmelio.Paybacks.Keys;
using static Galmelio.Paybacks.Statuses;
using System.Web;


using System.Linq;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.Forms.Requests;
using Unibase.Data.Models;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Utilities;
using System.Text.Json;
using System;
using System.Collections.Generic;
using Galmelio.Paybacks.Infos;
using Galmelio.Paybacks.Managers;
using Unibase.Platform.Managers;
using static Galmelio.Paybacks.Actions;
using static Galmelio.Paybacks.Keys;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.Forms.Requests;
using Unibase.Data.Models;
using Unibase.Platform.Forms.Providers;
using System.Text.Encodings.Web;
using CALBETRA.Managers;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    /// <summary>
    /// The same Actions key serves as this provider's UniqueId and as its one applied app.
    /// </summary>
    public class LoyalityAuditsPortabilityActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Paybacks.Providers.ActionProviders.LoyalityAuditsPortabilityActionProvider"; }
        }

        public string FormActionName
        {
            get { return "Loyality Audits Portability"; }
        }

        public string Description
        {
            get { return "Loyality Audits Portability ActionProvider"; }
        }

       public UniqueKey UniqueId
        {
            
            get
            {
                return Actions.LoyalityAuditsPortableControl;
            }
        }

        public int ActionType
        {
            // Runs as an action-based form action: one ExecuteAsync call per request, with no
            // separate grid or field handling here.
            get { return (Int32)FormActionType.ActionBased; }
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.LoyalityAuditsPortableControl };
            }
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,FormActionProviderObject providerObject)
        {
            object IDValue = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var dbContext = DependencyConfig.Resolve<IDbContext>();
            SelectRequest selectRequest = SelectRequest.FromRequest(request);

            var dcManager = DependencyConfig.Resolve<IDcManager>();
            var schemeManager = DependencyConfig.Resolve<ISchemeManager>();

            var contactManager = DependencyConfig.Resolve<IContactManager>();


            IDictionary<string, dynamic> input = requestObject;
            ActionResponse<FormActionResponse> result = new ActionResponse<FormActionResponse>();
            result.Result = new FormActionResponse();

            // "serialno", "sapcin" and "gifttedstatus" are read with the indexer, so an absent key
            // throws, and a null value throws on ToString. Only "gifteddate" is optional.
            string serialNumber = input["serialno"].ToString();
            var sapcin = input["sapcin"].ToString();
            // Convert.ToBoolean turns null into false and parses "true"/"false" strings. Any other
            // string throws FormatException.
            var giftedStatus = Convert.ToBoolean(input["gifttedstatus"]);
            var giftedDateText = input.TryGetValue("gifteddate", out object giftedDateValue) ? giftedDateValue?.ToString() : null;
            // A missing, null or empty date becomes null, so the update below clears gifteddate
            // rather than leaving it unchanged. Text is parsed with the current culture.
            DateTime? giftedDate = string.IsNullOrEmpty(giftedDateText) ? null : Convert.ToDateTime(giftedDateText);
            // An empty serial number skips every lookup and the update, so the method reports
            // success without writing anything.
            if (!string.IsNullOrEmpty(serialNumber))
            {


                var stockResponse = await dcManager.GetStockbySerialNoAsync(selectRequest, serialNumber);

                // Checked before the contact lookup, so an unknown serial is reported even when
                // the SAP CIN is also wrong.
                if (stockResponse.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", serialNumber + " Serial Number not found");
                }

                long loyaltyContactId = await contactManager.GetOrganizationBySAPCinAsync(selectRequest, sapcin);


                // A contact id of 0 is taken to mean no organization matched the SAP CIN.
                if (loyaltyContactId != 0)
                {
                    var audits = await schemeManager.GetLoyaltyAuditByContactIdAndStockIdAsync(selectRequest, loyaltyContactId, stockResponse.Result.StockId);
                    // No audit for this contact and stock pair means the item is not attributed to
                    // that contact, so nothing is updated.
                    if (audits.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", serialNumber + " Serial Number is  not belongs to this " + sapcin + " Contact");
                    }

                    // Keys are the column names of the loyalty audits table. Timestamps are stored
                    // in UTC.
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    values.Add("lastupdatedby", request.Identity.UserId);
                    values.Add("lastupdateddate", DateTime.UtcNow);
                    values.Add("gifttedstatus", giftedStatus);
                    values.Add("gifteddate", giftedDate);


                    // Only the single audit row found above is updated, matched by its
                    // loyaltyauditid.
                    Update query = new Update("galmeliopaybacks_loyaltyaudits")
                                   .Values(values)
                                   .Where(Exp.Eq("loyaltyauditid", audits.Result.LoyaltyAuditId));
                    var response = await _repository.ExecuteAsync(request, query);
                    // The repository's message is passed through unchanged as the error text.
                    if (response.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", response.Message);
                    }
                }
                else {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "SAPCIN - " + sapcin + " Not Found");
                }
            
            }

            // On success the caller gets its own input back, plus the default primary key value
            // rather than the audit id.
            result.Result.Obj = requestObject;
            result.Result.PkValue = providerObject.DefaultPKValue;
            return result;
        }
    }
}
