/*
 * Schedules an automatic invoice in the background after a form action, when the saved document is
 * a purchase dc. ExecuteAsync reads the DocParameters list from the request object and takes the
 * "galmeliotransact_dcs" entry. From that entry it reads the type, ids, primary key and
 * description. For a purchase with a usable description, it writes an API log entry and then
 * queues the dc manager's AutoInvoice call through the reminder manager, passing the new log id. A
 * success response carrying the unchanged request object is always returned.
 */
using Galmelio.Transact.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.CRM.Data;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Fields.Managers;
using Unibase.Platform.FormsMgmt.Managers;
using Unibase.Platform.Fragments.Managers;
using Unibase.Platform.History.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Queries;
using Unibase.Platform.Utilities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using System.Text.Json;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Reminders.Managers;
using Unibase.Core.Loggers;
using Unibase.Helpers.MessageHelper;
using Unibase.Core.Loggers.Enums;
using Galmelio.Transact;

namespace CALBETRA.Providers.ActionProviders
{
    public class SAPAutoInvoicePostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "CALBETRA.Providers.ActionProviders.SAPAutoInvoicePostActionProvider,CALBETRA";
            }
        }

        public string Description
        {
            get
            {
                return "SAPAutoInvoicePostActionProvider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Galmelio.Providers.Resources.ActionProviders.SAPAutoInvoice;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.SAPAutoInvoice };
            }
        }

        /// <summary>
        /// The action name paired with the SAPAutoInvoice key that AppliedApps and UniqueId expose.
        /// </summary>
        public string FormActionName => "SAPAutoInvoice";

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);
            var _ordermanager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Orders.Managers.IOrderManager>();
            // The dc manager is resolved here and captured by the background task's lambda further
            // down.
            var _dcManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IDcManager>();

            // The ExpandoObject is viewed as a dictionary so that its members can be read by key.
            IDictionary<string, dynamic> dictObj = obj;
            if (dictObj != null)
            {
                dynamic parameters = string.Empty;
                int dctypeid = 0;
                bool istransfer = false;
                string description = string.Empty;
                long LobId = 0;
                long BranchId = 0;
                dynamic pkid = 0;
                var isnewEntity = false;
                var pkColumn = "";
                long InstalledAppId = 0;
                // Indexing a dictionary throws KeyNotFoundException when "DocParameters" is
                // absent.
                List<DocParameter> docParameters = dictObj["DocParameters"];
                // Find returns the first entry with this doc type, or null; with no such entry
                // nothing is scheduled.
                var dcinfo = docParameters.Find(x => x.DocType == "galmeliotransact_dcs");
                if (dcinfo != null)
                {
                    parameters = (IDictionary<string, object>)dcinfo.Parameters;
                    pkColumn = dcinfo.PrimaryKeyColumn;
                    // These casts unbox the stored values, so each one must already be an int,
                    // long or bool of exactly that type, otherwise an InvalidCastException is
                    // thrown.
                    dctypeid = (int)parameters["dctypeid"];
                    LobId = (long)parameters["lobid"];
                    BranchId = (long)parameters["shipfromaddressid"];
                    isnewEntity = (bool)((IDictionary<string, object>)dcinfo.Parameters)["__IsNewEntity"];
                    // The key value is turned into a string and converted to the type named by
                    // Pk_DatatypeUniqueKey. For example, "42" becomes the long 42 when that name
                    // resolves to System.Int64.
                    pkid = Convert.ChangeType(((IDictionary<string, object>)dcinfo.Parameters)[pkColumn].ToString(), Type.GetType(dcinfo.Pk_DatatypeUniqueKey));
                    InstalledAppId = (long)parameters["installedappid"];
                    // The description is optional, so it keeps its empty default unless the key is
                    // present.
                    if (parameters.ContainsKey("description"))
                    {
                        description = parameters["description"];
                    }
                    // Only purchase dcs are invoiced, and only when the description is neither
                    // empty nor "0"; any other case falls through to the success response.
                    if (dctypeid == (int)Enums.DcType.Purchase && !istransfer && !string.IsNullOrEmpty(description) && description != "0")
                    {
                        var apiLogReq = new ApiLog();
                        // The log starts with status 0, a count of one and a Scheduled import
                        // status, recording that the work has been queued but not yet run.
                        apiLogReq.StatusCode = 0;
                        apiLogReq.ApiTypeId = ApiType.Integration;
                        apiLogReq.ApiName = "Auto Invoice";
                        apiLogReq.LogSourceId = Unibase.Core.Loggers.Enums.LogSource.Tool;
                        apiLogReq.IsNew = true;
                        apiLogReq.TotalCount = 1;
                        apiLogReq.RefColumnName1 = "Import Status for Child Tenant";
                        apiLogReq.RefColumnValue1 = Unibase.Platform.Portability.Enums.ImportStatus.Scheduled.ToString();
                        ApiLogger _apiLogger = new ApiLogger();
                        apiLogReq.Identity = request.Identity.ToString();
                        // The returned log id is passed into AutoInvoice, which ties the
                        // background run to this log entry.
                        string apiLogId = await _apiLogger.LogErrorAsync(apiLogReq, request.Identity.TenantId);
                        // The background request carries only the caller's identity.
                        var newactionRequest = new ActionRequest() { Identity = request.Identity };
                        var _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<IReminderManager>();
                        // The lambda delays the AutoInvoice call so that the reminder manager runs
                        // it as a named task, scoped by InstalledAppId.
                        await _reminderManager.RunUnibaseTaskAsync<object>(newactionRequest, "Auto Invoice ", () =>
                        {
                            return _dcManager.AutoInvoice(newactionRequest, description, pkid, apiLogId);
                        }, true, InstalledAppId);
                    }
                }
            }
            // This response is built on every path, including a null object or a non-purchase dc,
            // and echoes the request object with the default primary key value.
            FormActionResponse formAction_res = new FormActionResponse { Obj = (dictObj as ExpandoObject), PkValue = defaultPKValue };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }
    }
}
