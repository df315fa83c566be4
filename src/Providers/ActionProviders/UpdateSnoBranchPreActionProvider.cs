/*
 * Moves one stock item, found by the serial number on the submitted form, to the branch named by
 * the form's branch short code. The form action framework reads the action's identity from the
 * properties, then calls ExecuteAsync. ExecuteAsync reads both values from the request object and
 * looks up the stock row. It checks the input and the stock status, resolves the branch and then
 * writes the branch id into the stock row's CurrentWarehouseId. Every failure returns a "417"
 * error response with a message. Success returns the provider's default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Core.Helpers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.CRM.Companies.Managers;
using Newtonsoft.Json.Linq;
using Galmelio.Providers;
using Unibase.Core.Utilities;
using Microsoft.AspNetCore.Http;
using Unibase.Platform;
using Unibase.Core.Permissions;
using Unibase.Core.Infos;
using Newtonsoft.Json;
using static Galmelio.Providers.Resources;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Core.Entities.Utilities;
using Unibase.Platform.Filters;
using Unibase.Core.Utilities.Policies;
using Galmelio.Transact.Utilities.Managers;
using Galmelio.CRM.Companies.Infos;

namespace CALBETRA.Providers.ActionProviders
{
    class UpdateSnoBranchPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // Assembly-qualified type name in the "Namespace.Type,Assembly" form, so it must
                // change if the class or assembly is renamed or moved.
                return "CALBETRA.Providers.ActionProviders.UpdateSnoBranchPreActionProvider,CALBETRA";
            }
        }
        public string FormActionName
        {
            get
            {
                return "Update SnoBranch";
            }
        }

        public string Description
        {
            get
            {
                return "Update SnoBranch";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Resources.ActionProviders.UpdateSnoBranch;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // Holds only the same key that UniqueId returns.
                return new List<UniqueKey>
                {
                    Resources.ActionProviders.UpdateSnoBranch

                };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var DefaultPKValue = providerObject.DefaultPKValue;
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            // The request object must implement IDictionary<string, object>, or this cast throws
            // InvalidCastException.
            var dictObj = (IDictionary<string, object>)obj;
            var controlResult = new ActionResponse<ExpandoObject>();
            IDcManager _dcManager = DependencyConfig.Resolve<IDcManager>();
            ICompanyManager _companyManager = DependencyConfig.Resolve<ICompanyManager>();


            var srequest = SelectRequest.FromRequest(request);
            // A missing key makes the dictionary indexer throw. A key that is present with a null
            // value yields null through the ?. operator, and the checks below then reject it.
            var SerialNo = dictObj["serialno_serialno"]?.ToString();
            var branchCode = dictObj["currentwarehouseid_branchshortcode"]?.ToString();

            SelectResponse<Stock> StockInfo = await _dcManager.GetStockbySerialNoAsync(srequest, SerialNo, 0L, 0L);
            // Empty or null input is rejected before any branch lookup or update takes place.
            if (string.IsNullOrEmpty(SerialNo))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", $"Serial Number required");
            }
            if (string.IsNullOrEmpty(branchCode))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", $"Branch required");
            }
            // A null Result means no stock row matched the serial number.
            if (StockInfo.Result == null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", $"{SerialNo} - Serial Number not found");
            }
            // Only these two status ids may be reassigned; any other status falls through to the
            // else branch and returns an error without writing anything.
            if (StockInfo.Result.StockStatusId == 5 || StockInfo.Result.StockStatusId == 9)// 5- AgentAllocated && 9- BranchStockTransfered
            {
                var BranchInfo = await _companyManager.GetBranchbyCodeAsync(srequest, branchCode);
                if (BranchInfo.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", $"{branchCode} - Branch not found");
                }
                // Records who made the change and when, in UTC, and sets the stock's warehouse to
                // the resolved branch's id.
                var stock_values = new Dictionary<string, object>()
                           {
                               { "lastupdatedby", request.Identity.UserId },
                               { "lastupdateddate", DateTime.UtcNow },
                               { "CurrentWarehouseId", BranchInfo.Result.BranchId }
                           };

                // Filtering on the stock's own id limits the update to the single row that was
                // found by serial number.
                Update stockUpdate = new Update("galmeliotransact_stocks")
                                   .Values(stock_values)
                                   .Where(Exp.Eq("stockid", StockInfo.Result.StockId));
                var result = await BaseManager._repository.ExecuteAsync(request, stockUpdate);
                // The repository's error message is passed straight back to the caller, so the
                // client sees the database-side reason for the failure.
                if (result.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", result.Message);
                }
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", $"{SerialNo} - Serial Number is not  Allocated/Transfer");

            }
            // The response carries no object; PkValue echoes the DefaultPKValue taken from the
            // provider object at the start.
            FormActionResponse res = new FormActionResponse();
            res.Obj = null;
            res.PkValue = DefaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Branch Updated Successfully", res);

        }

    }
}
