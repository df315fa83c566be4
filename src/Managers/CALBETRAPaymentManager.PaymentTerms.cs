/*
 * Fetches the payment term items of an invoice by running a stored analytics report, looked up by
 * its unique name, with the invoice id as a hidden equality filter. The report manager is resolved
 * from the dependency container and is called twice: first to find the report's definition, then
 * to execute it by id. The single report result is returned inside a success response.
 */
using Galmelio.Paybacks.Infos;
using Galmelio.Paybacks.Managers.Interfaces;
using Galmelio.Paybacks.Requests;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers.Interfaces;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Crm;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers.Interfaces;
using Galmelio.Transact.Invoices.Requests;
using CALBETRA.Infos;
using CALBETRA.Managers;
using CALBETRA.Managers.Interfaces;
using CALBETRA.Requests;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Analytics.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Attachments.Managers;
using Unibase.Platform.Caching;
using Unibase.Platform.Components;
using Unibase.Platform.Core.Managers.Interfaces;
using Unibase.Platform.Data;
using Unibase.Platform.Entities.Infos;
using Unibase.Platform.Facets.Infos;
using Unibase.Platform.Info;
using Unibase.Platform.Managers;
using Unibase.Platform.Managers.InStorage;
using Unibase.Platform.Objects.Infos;
using Unibase.Platform.Query.Create;
using Unibase.Platform.Readers;
using Unibase.Platform.Requests;
using Unibase.Platform.Tasks.Infos;
using Unibase.Platform.Users.Infos;

namespace CALBETRA.Managers
{
    partial class CALBETRAPaymentManager : Unibase.Platform.Managers.BaseManager, ISPRLPaymentManager
    {
        /// <summary>
        /// Exposed as a select data source taking one parameter, invoiceid.
        /// </summary>
        [Unibase.Platform.DataSources.Attributes.SelectMethod(ApiName = "getpaymenttermitemsbyinvoiceid", AppName = "calbetra", ModuleName = "payments", PackageName = "galmelio", UniqueName = "galmelio_transact_payments_getpaymenttermitemsbyinvoiceid", Description = "get payment term items by invoiceid", ParamName1 = "invoiceid", MethodName = "getpaymenttermitemsbyinvoiceid")]

        public async Task<SelectResponse<object>> GetPaymentTermItemsByInvoiceIdAsync(SelectRequest srequest, long InvoiceId)
        {
            List<string> tables = new List<string>();
            // Resolved on each call rather than injected, so each call gets whatever the container
            // provides.
            IReportManager _reportManager = Unibase.Dependency.DependencyConfig.Resolve<IReportManager>();
            // The report is located by its unique name; its id is needed below to run it.
            var reportinfo = await _reportManager.GetReportAsync(srequest, "Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems");
            // The run overload takes an ActionRequest, so one is built from the incoming select
            // request.
            var arequest = ActionRequest.FromRequest(srequest);
            // When no report has that name, nothing runs and the method still returns success with
            // an empty list.
            if(reportinfo.Result != null)
            {
                List<Unibase.Platform.Analytics.Requests.HiddenParameters> parameterlist = new List<Unibase.Platform.Analytics.Requests.HiddenParameters>();
                Unibase.Platform.Analytics.Requests.HiddenParameters parameters = new Unibase.Platform.Analytics.Requests.HiddenParameters();
                // An id of 0 adds no filter, so the report then runs with no input parameters at
                // all.
                if (InvoiceId != 0)
                {
                    parameters = new Unibase.Platform.Analytics.Requests.HiddenParameters
                    {
                        Key = "invoiceid",
                        Value = InvoiceId.ToString(),
                        ExpOp = Unibase.Data.Expressions.ExpOp.EQ
                    };
                    parameterlist.Add(parameters);
                }
                Unibase.Platform.Analytics.Requests.ReportViewer reportreq = new Unibase.Platform.Analytics.Requests.ReportViewer
                {
                    ReportId = reportinfo.Result.ReportId,
                    InputParameters = parameterlist,                   
                    IsJson = false,
                    IsStaticReport = true
                };
                var reportdata = await _reportManager.GetReportAsync(arequest, reportreq);
                // The result is handled dynamically, so its conversion for the string list is
                // decided at run time.
                dynamic reportResult = reportdata.Result;
                tables.Add(reportResult);

            }
            // The count argument is always 0, whatever the list holds.
            return SelectResponse<object>.CreateSuccessResponse("Success", tables, 0);
        }
    }
}
