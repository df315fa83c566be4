/*
 * Saves a payment or a receipt from a CALBETRA payment request by building a flat set of form
 * fields and submitting them through the dynamic form manager. The request's free-text bank and
 * remark fields are HTML-encoded first. The method then picks the create form by payment type,
 * requires at least one invoice, and gathers dues allocations plus the contact of the first
 * invoice. It resolves the default series for the type and mode and the ledger for payments, and
 * builds one journal entry. The saved form's result becomes the returned Payment's PaymentId.
 */
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Paybacks.Managers;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Payments.Enums;
using Galmelio.Transact.Payments.Infos;
using Galmelio.Transact.Payments.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Options;
using static Unibase.Platform.Core.Series.Util.Constants;
using JournalAlloc = Galmelio.Transact.Accounting.Requests.JournalAlloc;
using CALBETRA.Managers.Interfaces;

namespace CALBETRA.Managers
{
    partial class CALBETRAPaymentManager : BaseManager, ISPRLPaymentManager
    {
        /// <summary>
        /// Returns an error response, never an exception, for problems raised inside the try block;
        /// each early exit carries its own error code ("1", "error" or "417").
        /// </summary>
        public async Task<ActionResponse<Payment>> SaveCALBETRAPaymentAsync(ActionRequest request, CALBETRAPaymentReq paymentReq)
        {
            #region encode special characters (</>) in the remarks and bank details

            // Encoding runs before the try block; a null request skips it and then fails at the
            // enum parse below, which the catch turns into an error response.
            if (paymentReq != null)
            {
                // HtmlEncode turns characters such as < and > into entities, and these encoded
                // values are what get stored; BankRefNo is saved encoded as both chequeno and
                // bankrefno.
                paymentReq.ChequeRemarks = HttpUtility.HtmlEncode(paymentReq.ChequeRemarks);
                paymentReq.Remark = HttpUtility.HtmlEncode(paymentReq.Remark);
                paymentReq.BankRefNo = HttpUtility.HtmlEncode(paymentReq.BankRefNo);
                paymentReq.BankBranch = HttpUtility.HtmlEncode(paymentReq.BankBranch);
            }

            #endregion
            try
            {
                var srequest = SelectRequest.FromRequest(request);
                var _FormManager = DependencyConfig.Resolve<IFormManager>();
                var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                var _appManager = DependencyConfig.Resolve<IAppManager>();
                var _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                var _paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                var _paymentTermManager = DependencyConfig.Resolve<IPaymentTermManager>();

                // Enum.Parse on a numeric string succeeds even for an undefined number, so an
                // unknown type id shows as the bare number in the messages where Paymenttype is
                // used.
                var Paymenttype = Enum.Parse(typeof(PaymentType), paymentReq.PaymentTypeId.ToString());
                // The receipt form is the default; only PaymentType.Payment switches to the
                // payments form.
                var formName = "Galmelio_Extension_Transact_Receipt_App_Receipt_CreateForm";
                if (paymentReq.PaymentTypeId == (int)PaymentType.Payment)
                {
                    formName = "Galmelio_Extension_Transact_Payments_App_Payments_CreateForm";
                }
                var formResponse = await _FormManager.GetFormAsync(srequest, formName);
                // A missing form ends in the else branch with a "Form not found" error.
                if (formResponse.Result != null)
                {
                    #region Check whether invoice is exist or not in the payment request
                    // A null InvoiceIds list throws here and is reported through the catch instead
                    // of this message.
                    if (paymentReq.InvoiceIds.Count == 0)
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("1", "Invoice not found.");
                    }
                    #endregion

                    #region Dues Data
                    var duesComponentData = new SelectResponse<List<JournalAlloc>>();
                    Int64 enterpriseContactId = 0;
                    Int64 SellerContactId = 0;
                    // Dues are looked up for every invoice in the request and later sent as a JSON
                    // string in the Dues field.
                    duesComponentData = await GetDuesComponentDataAsync(srequest, paymentReq.InvoiceIds);
                    // The contact comes from the first invoice only; if that invoice is not found
                    // the id stays 0.
                    enterpriseContactId = (await _invoiceManager.GetInvoiceAsync(srequest, paymentReq.InvoiceIds[0])).Result?.ContactId ?? 0;
                    #endregion

                    Int64 seriesId = 0;
                    // The default series arrives as a JSON string, so an empty or null result
                    // means no default series is set up for this type and mode.
                    var defaultPaymentSeries = await _paymentManager.GetDefaultPaymentSeriesAsync(srequest, paymentReq.PaymentTypeId, paymentReq.PaymentModeId);
                    if (string.IsNullOrEmpty(defaultPaymentSeries.Result))
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("error", "Default Series For " + Paymenttype + " is not found.");
                    }
                    // Parse the JSON into a Voucher object
                    var seriesSetting = JsonHelper.DeserializeJson<Voucher>(defaultPaymentSeries.Result);

                    // A parsed series id of 0 is treated the same as a missing series.
                    seriesId = seriesSetting.SeriesId;
                    if (seriesId == 0)
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("error", "Default Series For " + Paymenttype + " is not found.");
                    }

                    SeriesType seriesType = SeriesType.Payment;
                    short index = 1;
                    // The ledger comes from the payment series setting at index 1, whatever
                    // payment mode was requested.
                    var seriesPaymentMode = await _paymentManager.GetSeriesSettingAsync(srequest, seriesType, index);
                    Int64 LedgerId = 0;
                    // Check if series setting exists
                    if (seriesPaymentMode.Result != null)
                    {
                        LedgerId = seriesPaymentMode.Result.LedgerId;
                    }
                    else
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("417", "Ledger is not configured for Paymentmode");
                    }

                    #region JournalEntry
                    // A single entry carries the whole PaymentAmount against the resolved ledger,
                    // with discount, penalty and TDS accounts left at 0.
                    List<JournalEntry> JournalEntries = new List<JournalEntry>();
                    JournalEntries.Add(new JournalEntry()
                    {
                        PaymentModeId = paymentReq.PaymentModeId,
                        RefNo = paymentReq.RefNo,
                        LedgerId = LedgerId,
                        RefDate = paymentReq.RefDate,
                        ChequeNo = paymentReq.BankRefNo,
                        ChequeDate = paymentReq.BankRefDate,
                        BankId = paymentReq.BankId,
                        BankBranch = paymentReq.BankBranch,
                        PaymentAmount = paymentReq.PaymentAmount,
                        JournalEntryId = 0,
                        DiscountAccountId = 0,
                        PenalityAccountId = 0,
                        TDSAccountId = 0
                    });
                    #endregion

                    // The lowercase member names serve as form field names for SaveDynFormAsync;
                    // fields set to "0" carry no value from the request.
                    dynamic paymentdata = new ExpandoObject();
                    paymentdata.paymentid = "0";
                    paymentdata.journalid = "0";
                    paymentdata.journalno = "0";
                    paymentdata.journaltypeid = "0";
                    paymentdata.decimalpoints = "0";
                    paymentdata.refno = "0";
                    paymentdata.firstledgerid = "0";
                    paymentdata.secondledgerid = "0";
                    paymentdata.issystemgenerated = "0";
                    paymentdata.journalstatusid = "0";
                    paymentdata.branchid = paymentReq.BranchId;
                    paymentdata.paymenttypeid = paymentReq.PaymentTypeId;
                    paymentdata.tempjournalno = "0";
                    paymentdata.advanceamount = "0";
                    paymentdata.paymentstatusid = "0";
                    paymentdata.stageid = "0";
                    paymentdata.totalamount = "0";
                    paymentdata.paymentamount = "0";
                    paymentdata.journal_paymentmodeid = "0";
                    paymentdata.refdate = paymentReq.RefDate;
                    paymentdata.seriesid = seriesId;
                    paymentdata.paymentmodeid = paymentReq.PaymentModeId;
                    paymentdata.journal_seriesid = seriesId;
                    paymentdata.payment_contactid = "0";
                    paymentdata.payment_orgcontactid = "0";
                    paymentdata.remoteid = "0";
                    paymentdata.templateid = "0";
                    paymentdata.chequeno = paymentReq.BankRefNo;
                    paymentdata.bankid = paymentReq.BankId;
                    paymentdata.bankrefno = paymentReq.BankRefNo;
                    paymentdata.bankrefdate = paymentReq.BankRefDate;
                    paymentdata.bankbranch = paymentReq.BankBranch;
                    // SellerContactId is still 0 at this point, so the contact of the first
                    // invoice is used.
                    paymentdata.contactid = SellerContactId == 0 ? enterpriseContactId : SellerContactId;
                    // The journal date is the server's local time when the request is saved, not
                    // RefDate.
                    paymentdata.journaldate = DateTime.Now;
                    // The journal entries travel as a JSON string inside the form data, not as a
                    // nested object.
                    paymentdata.PaymentEntries = System.Text.Json.JsonSerializer.Serialize(JournalEntries);
                    paymentdata.paymentaccountid = "0";
                    paymentdata.lobid = 0;
                    paymentdata.Wallets = "";
                    paymentdata.Dues = System.Text.Json.JsonSerializer.Serialize(duesComponentData);
                    paymentdata.notes = "";
                    paymentdata.isAnonymousUser = true;
                    paymentdata.journalallocid = 0;
                    paymentdata.refid = paymentReq.RefId;

                    // The original request is passed here, while the lookups above use the
                    // SelectRequest built from it.
                    var savePayment = await _FormManager.SaveDynFormAsync(request, formResponse.Result.FormId, paymentdata);
                    // Only a Failed status is treated as an error; any other status goes on to
                    // build the success response.
                    if (savePayment.Status == ResponseStatus.Failed)
                    {
                        return ActionResponse<Payment>.CreateErrorResponse("417", savePayment.Message);
                    }

                    var PaymentRes = new Payment();
                    // The save result is taken as the new payment's id.
                    PaymentRes.PaymentId = savePayment.Result;

                    return ActionResponse<Payment>.CreateSuccessResponse(Paymenttype + " Saved Successfully", PaymentRes);
                }
                else
                {
                    return ActionResponse<Payment>.CreateErrorResponse("1", Paymenttype + " Form not found.");
                }
            }
            catch (Exception ex)
            {
                // The exception message is returned to the caller as the error text with code "1".
                return ActionResponse<Payment>.CreateErrorResponse("1", ex.Message);
            }

        }
    }
}
