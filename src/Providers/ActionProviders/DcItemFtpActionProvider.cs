/*
 * Form action that, when a DcItem form is being created, has the integration manager run the
 * "calbetra_ftp_order" service with the new record's key as its payload. A failed service call
 * becomes an error response; otherwise the submitted object and its key are returned as a success.
 */
using Galmelio.Transact;
using System.Dynamic;
using Unibase.Configurations;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Helpers.JsonHelper;
using Unibase.Helpers.LogHelper;
using Unibase.Platform.Integrations.Managers;

namespace CALBETRA.Providers.ActionProviders
{
    public class DcItemFtpActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass => "CALBETRA.Providers.ActionProviders.DcItemFtpActionProvider,CALBETRA";
        public string FormActionName => "DcItem FTP";
        public string Description => "Dcitem Ftp";

        public UniqueKey UniqueId => Galmelio.Providers.Resources.ActionProviders.DcItemFtp;
        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var iscreateform = providerObject.IsCreateForm;
            var dictObj = (IDictionary<string, object>)obj;
            var res = new FormActionResponse();
            res.PkValue = defaultPKValue;
            IIntegratorManager integrationManager = DependencyConfig.Resolve<IIntegratorManager>();
            // Only creation triggers the service; saving an existing record goes straight to the
            // success response.
            if (iscreateform)
            {
                dynamic dcobject = new ExpandoObject();
                // The payload carries only the default primary key, so the service identifies the
                // record by that value under the name dcid.
                dcobject.dcid = defaultPKValue;
                ExecuteService executeService = new ExecuteService();
                executeService.PayLoad = dcobject as ExpandoObject;
                var result = await integrationManager.ExecuteRequestByServiceCodeAsync(request, "calbetra_ftp_order", executeService);
                if (result.Status == ResponseStatus.Error)
                {
                    // Returns code 417 with the service's message, so the form sees the
                    // integration failure and no success response is built.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", result.Message.ToString());
                }
            }

            var formResponse = new FormActionResponse();
            // The as cast gives null when the request object is not an ExpandoObject, so Obj is
            // left empty instead of throwing.
            formResponse.Obj = dictObj as ExpandoObject;
            formResponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formResponse);

        }

        /// <summary>
        /// Limits this action to the DcItem app.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.DcItem };

    }
}
