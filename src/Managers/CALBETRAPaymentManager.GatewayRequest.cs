/*
 * Prepares encrypted payment and enquiry requests for a card gateway covering a set of invoices,
 * and records the attempt. It parses a comma-separated invoice id list from the dynamic input,
 * loads those invoices and their dues, and rejects the call if any invoice already has a payment
 * item with status 1. It builds checksums and query strings, encrypts them, and returns both in
 * the response dictionary. It then saves one payment header row, and uses the id generated for it
 * to save one payment item row per loaded invoice.
 */
using Galmelio.Paybacks.Platform.Requests;
using Galmelio.Paybacks.Requests;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Payables.Infos;
using Galmelio.Transact.Payables.Query;
using Galmelio.Transact.Payables.Query.Parameters;
using CALBETRA.Infos;
using CALBETRA.Managers.Interfaces;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace CALBETRA.Managers
{
    internal partial class CALBETRAPaymentManager : BaseManager, ISPRLPaymentManager
    {
        public async Task<ActionResponse> GetCreatePaymentRequest(ActionRequest arequest, dynamic obj)
        {
            // The same select request is reused for every query and for the installed-app lookup,
            // and its filter is replaced along the way.
            var selectRequest = new SelectRequest(arequest.Transaction) { Identity = arequest.Identity };
            var userId = arequest.Identity.UserId;
            var username = arequest.Identity.Name;
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            var _contactManager = DependencyConfig.Resolve<IContactManager>();
            var response = new Dictionary<string, string>();
            var objdict = obj as IDictionary<string, object>;

            string invoiceNos = objdict["InvoiceNo"].ToString();
            var filter = selectRequest.Filter();
            // An input of exactly "," means no ids, so no invoice-id filter is added and the dues
            // lookup below is skipped.
            if (invoiceNos != ",")
            {
                // Empty segments are dropped before parsing, so "12,15," gives [12, 15]; a
                // non-numeric segment makes long.Parse throw a FormatException.
                var invoiceNosArray = invoiceNos.Split(',', StringSplitOptions.None).Where(x => !string.IsNullOrEmpty(x)).ToArray().Select(long.Parse).ToArray();
                filter = filter & Exp.In(Invoice.Property.InvoiceId.ToString(), invoiceNosArray);
            }
            selectRequest.Filter(filter);
            var invoices = await _repository.GetListAsync<Invoice>(selectRequest);

            var duesResponse = new SelectResponse<List<JournalAlloc>>();
            if (invoiceNos != ",")
            {
                var invoiceids = invoiceNos.Split(',', StringSplitOptions.None).Where(x => !string.IsNullOrEmpty(x)).ToList().Select(long.Parse).ToList();

                duesResponse = await GetDuesComponentDataAsync(selectRequest, invoiceids);

            }



            // refuse invoices that already have a successful payment (payment status 1)


            if (invoices.Result != null)
            {


                // The list is parsed again here; for the "," input it is empty.
                var invoiceidsloop = invoiceNos.Split(',', StringSplitOptions.None).Where(x => !string.IsNullOrEmpty(x)).ToList().Select(long.Parse).ToList();

                var filter1 = selectRequest.Filter();
                filter1 = filter1 & Exp.Eq(PaymentItems.Property.PaymentStatusId.ToString(), 1);
                filter1 = filter1 & Exp.In(PaymentItems.Property.InvoiceId.ToString(), invoiceidsloop);
                selectRequest.Filter(filter1);


                var PaymentItemsList = await _repository.GetListAsync<PaymentItems>(selectRequest);
                // Any matching row aborts the whole request before anything is encrypted or saved,
                // and the message lists the invoice numbers joined by "|".
                if (PaymentItemsList.Result.Count > 0)
                {
                    var duplicateInvoiceItems = string.Join("|", PaymentItemsList.Result.Select(p => p.InvoiceNo));
                    return ActionResponse.CreateErrorResponse("417", "You have allready done payment for this invoice no's: " + duplicateInvoiceItems);
                }


                #region Gateway payment and enquiry requests

                // The charged amount is the sum of the Credit values of the dues allocations, not
                // the invoice totals that the item rows store below.
                var amount = duesResponse.Result.Sum(x => x.Credit);
                var RID = "BIZ" + objdict["RID"].ToString();
                var CRN = objdict["CRN"].ToString();
                var TRA = amount;
                var SAPCIN = await _contactManager.GetSapCinAsync(selectRequest, userId);
                // The counter value falls back to a fixed code when the contact lookup returns
                // null or empty.
                var SAPCOUNTER = !string.IsNullOrEmpty(SAPCIN) ? SAPCIN : "000001";
                var RE4 = username;
                var RE5 = amount;
                // The checksum input concatenates merchant id, RID, CRN, amount and key in this
                // order, and the amount's default string form is part of the hashed text.
                var CKSplain = "YOUR_MERCHANT_ID" + RID + CRN + RE5 + "YOUR_CHECKSUM_KEY";
                var CKS = await ComputeSha256Hash(CKSplain);



                // PPI packs CRN, the current date, the counter, the username and the amount into
                // one pipe-separated value. The "/" in the M/d/yyyy format is replaced by the
                // current culture's date separator, and the Replace call removes it when that
                // separator is "-".
                var paymentPlainText = $"CID=YOUR_MERCHANT_ID&RID={RID}&CRN={CRN}&AMT={RE5}&VER=1.0&TYP=TEST&CNY=" +
                              $"INR&RTU=https://payments-uat.example//#/axisgateway/&PPI={CRN}|{DateTime.Now.ToString("M/d/yyyy").Replace("-", "")}|{SAPCOUNTER}|{RE4}|{RE5}&RE1=MN&RE2=&RE3=&RE4=&RE5=&CKS={CKS}";

                // The encrypted string is what the caller receives under "PaymentRequest".
                var PaymentRequest = await _AESEncrypt("YOUR_AES_KEY_16B", paymentPlainText);

                response.Add("PaymentRequest", PaymentRequest);

                //// Function for enquiry GetPayment
                var CKSPaymentEnquiryplain = "YOUR_MERCHANT_ID" + RID + CRN + "YOUR_CHECKSUM_KEY";
                var CKSPaymentEnquiry = ComputeSha256Hash(CKSPaymentEnquiryplain).Result;
                // The enquiry carries no amount, so its checksum covers only merchant id, RID, CRN
                // and key.
                var InputPaymentEnquiry = $"CID=YOUR_MERCHANT_ID&RID={RID}&CRN={CRN}&VER=1.0&TYP=TEST&CRN={CRN}&CKS={CKSPaymentEnquiry}";
                var PaymentEnquiry = await _AESEncrypt("YOUR_AES_KEY_16B", InputPaymentEnquiry);
                response.Add("PaymentEnquiry", PaymentEnquiry);


                #endregion


                var appName = "Galmelio_Extension_Transact_Receipts_App_Receipts";
                // If the receipts app is not installed, the rows are saved with installed app id
                // 0.
                var app = await _appManager.GetInstalledAppAsync(selectRequest, appName);
                long installedAppId = 0;
                if (app.Result != null)
                    installedAppId = app.Result.InstalledAppId;


                // transaction type -Receipts

                var isNewEntity = true;
                var options = new EntityOptions
                {
                    Id = 0,
                    IsIdentity = true,
                    IsNewEntity = isNewEntity,
                    TableName = "galmeliotransact_sprlpayments",
                    PkColumn = "sprlpaymentid",
                    IsExcludeFromAudit = false
                };

                dynamic entity = new Dictionary<string, object>();

                if (isNewEntity)
                {
                    // These marker keys are only added for new entities.
                    entity.Add("__IsNewEntity", isNewEntity);
                    entity.Add("__Id", 0);
                }

                // Formatting and parsing the current time again drops the fractional seconds from
                // the stored payment date.
                entity.Add("paymentdate", Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")));
                entity.Add("customercode", SAPCOUNTER);
                entity.Add("customername", RE4);
                entity.Add("paymentamount", RE5);
                entity.Add("statusid", 1);
                entity.Add("referenceid", RID);
                entity.Add("customerreferencenumber", CRN);
                // The stored checksum text is the hash input with the key token removed, next to
                // the resulting hash.
                entity.Add("paymentchecksum", CKSplain.Replace("YOUR_CHECKSUM_KEY", ""));
                entity.Add("paymentcsk", CKS);
                entity.Add("paymentplaintext", paymentPlainText);
                entity.Add("paymentiparameter", PaymentRequest);
                entity.Add("enquarychecksum", CKSPaymentEnquiryplain.Replace("YOUR_CHECKSUM_KEY", ""));
                entity.Add("enquarycsk", CKSPaymentEnquiry);
                entity.Add("enquaryplaintext", InputPaymentEnquiry);
                entity.Add("enquaryiparameter", PaymentEnquiry);
                // app details

                entity.Add("installedappid", installedAppId);
                // The header is saved before the items because each item needs the header's
                // generated id.
                var paymentResult = await _repository.SaveAsync(arequest, options, entity);

                // If the header save returns no result, no item rows are written, but the method
                // still returns success with the encrypted strings.
                if (paymentResult.Result != null)
                {
                    // This loop runs over the invoices loaded earlier, not over the parsed id
                    // list, so ids with no invoice row get no item.
                    for (int i = 0; i < invoices.Result.Count; i++)
                    {
                        var invoice = invoices.Result[i];

                        var isNewItem = true;
                        var itemoption = new EntityOptions
                        {
                            Id = 0,
                            IsIdentity = true,
                            IsNewEntity = isNewItem,
                            TableName = "galmeliotransact_sprlpaymentitems",
                            PkColumn = "sprlpaymentitemid",
                            IsExcludeFromAudit = false
                        };

                        dynamic itementity = new Dictionary<string, object>();

                        if (isNewItem)
                        {
                            itementity.Add("__IsNewEntity", isNewItem);
                            itementity.Add("__Id", 0);
                        }

                        // The id is read from the "_Id" key of the save result and converted
                        // through its string form.
                        itementity.Add("sprlpaymentid", Convert.ToInt64(paymentResult.Result["_Id"].ToString()));
                        itementity.Add("invoiceid", Convert.ToInt64(invoice.InvoiceId));
                        itementity.Add("invoiedate", invoice.InvoiceDate);
                        itementity.Add("paymentterm", invoice.PaymentTermName);
                        itementity.Add("paymentamount", invoice.TotalAmount);
                        // app details

                        itementity.Add("installedappid", installedAppId);
                        itementity.Add("statusid", 1);
                        await _repository.SaveAsync(arequest, itemoption, itementity);
                    }
                }
            }

            // When no invoice list was returned, the dictionary is empty and no rows are saved.
            return ActionResponse.CreateSuccessResponse("", response);






        }
    }


}
