/*
 * Handles the gateway side of payments. It offers AES helpers that encrypt and decrypt values
 * exchanged with the gateway and a SHA-256 hex checksum. UpdatePaymentStatus verifies a callback's
 * checksum, maps its result text to a status id and writes the gateway fields onto the
 * galmeliotransact_sprlpayments row matched by referenceid. On success it reads that row back and
 * passes it to SavePaymentByGateWay, which books a payment and advances the invoice stage inside
 * one transaction. GetDuesComponentDataAsync separately builds one due allocation per invoice,
 * reduced by a late-fee or discount amount taken from the invoice's payment term item.
 */
using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using System.Dynamic;
using System.Text.Json;
using System.Collections.Generic;
using System.Security.Cryptography;
using Unibase.Data;
using Unibase.ORM;
using Unibase.Platform.DataSources.Attributes;
using System.Linq;
using Unibase.Data.Sql;
using System.Text;
using System.Web;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Core.Extensions;
using Galmelio.Transact.Payments.Infos;
using System.Data;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Payments.Requests;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Dependency;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Accounting.Managers;
using CALBETRA.Extensions;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.CRM.Orgs.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Infos;

namespace CALBETRA.Managers
{
    internal partial class CALBETRAPaymentManager : BaseManager, Interfaces.ISPRLPaymentManager
    {
        #region Action Methods
        #region AESEncrypt

        /// <summary>
        /// Encrypts plainText with the ASCII bytes of Key using AES in ECB mode with the default
        /// PKCS7 padding, and returns the result as Base64. Key must encode to 16, 24 or 32 bytes,
        /// or setting aesAlg.Key throws. Padding rounds the output up to the next multiple of 16
        /// bytes, so a 20-character text gives 32 bytes, which is 44 Base64 characters. Characters
        /// outside ASCII become '?' before encryption.
        /// </summary>
        [SelectMethod(AppName = "calbetra", PackageName = "galmelio", ModuleName = "payments",  UniqueName = "galmelio_transact_payments_aesencrypt", MethodName = "aesencrypt", ApiName = "get aese ncrypt", Description = "get aese ncrypt", ParamName1 = "plainText", ParamName2 = "Key")]
        public async Task<string> AESEncrypt(string plainText,string Key)
        {
            // Task.Delay(0) returns an already completed task, so the whole method runs
            // synchronously on the caller's thread.
            await Task.Delay(0);
            byte[] keyArray = Encoding.ASCII.GetBytes(Key);
            byte[] toEncryptArray = Encoding.ASCII.GetBytes(plainText);
            using Aes aesAlg = System.Security.Cryptography.Aes.Create("AES");
            // ECB uses no IV, so the same text and key always give the same ciphertext.
            aesAlg.Mode = CipherMode.ECB;
            aesAlg.Key = keyArray;
            using ICryptoTransform cTransform = aesAlg.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }
        #endregion

        #region  Action Method
        /// <summary>
        /// Reads "Key" and "PlainText" from the posted object and delegates to _AESEncrypt. A
        /// missing entry throws KeyNotFoundException from the dictionary indexer, and a null value
        /// throws on ToString.
        /// </summary>
        [ActionMethod(AppName = "calbetra", PackageName = "galmelio", ModuleName = "payments", UniqueName = "galmelio_transact_payments_Updateaesencrypt", MethodName = "aesencrypt", ApiName = "update aesencrypt", Description = "Update aese ncrypt")]
        public async Task<string> AESEncrypt(ExpandoObject obj)
        {
            dynamic TObj = obj;
            string Key = ((IDictionary<String, Object>)TObj)["Key"].ToString(); string PlainText = ((IDictionary<String, Object>)TObj)["PlainText"].ToString();
            return await _AESEncrypt(Key, PlainText);
        }
        #endregion


        #region  Internal Method

        /// <summary>
        /// Performs the same steps as the SelectMethod overload, but takes Key first and PlainText
        /// second, which is the reverse of the public overload's order.
        /// </summary>
        internal async Task<string> _AESEncrypt(string Key, string PlainText)
        {
            await Task.Delay(0);
            byte[] keyArray = Encoding.ASCII.GetBytes(Key);
            byte[] toEncryptArray = Encoding.ASCII.GetBytes(PlainText);
            using Aes aesAlg = System.Security.Cryptography.Aes.Create("AES");
            aesAlg.Mode = CipherMode.ECB;
            aesAlg.Key = keyArray;
            using ICryptoTransform cTransform = aesAlg.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }


        #endregion

        #endregion

        #region Action Methods
        #region checksum

        /// <summary>
        /// Hashes the UTF-8 bytes of the input with SHA-256 and returns 64 lowercase hex
        /// characters. UpdatePaymentStatus compares its result against the gateway checksum.
        /// </summary>
        [SelectMethod(AppName = "calbetra", PackageName = "galmelio", ModuleName = "payments",  UniqueName = "galmelio_transact_payments_checksum", MethodName = "checksum", ApiName = "get checksum", Description = "get checksum", ParamName1 = "checksum")]
        public async Task<string> ComputeSha256Hash(string checksum)
        {
            await Task.Delay(0);
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(checksum));
                var builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "x2" writes each byte as two lowercase digits, keeping leading zeros (0x0A
                    // becomes "0a"). The checksum comparison is case-sensitive, so this casing
                    // matters.
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
        #endregion
        #region UpdateDecrypt

        /// <summary>
        /// Reverses the gateway encoding. It reads "Key" and "i", URL-decodes and Base64-decodes i,
        /// decrypts it with Rijndael in ECB mode using the UTF-8 bytes of key, and returns the
        /// UTF-8 text in a success response. For ASCII keys this matches the key bytes that
        /// AESEncrypt uses.
        /// </summary>
        [ActionMethod(AppName = "calbetra", PackageName = "galmelio", ModuleName = "payments", UniqueName = "galmelio_transact_payments_UpdateDecrypt", MethodName = "Decrypt", ApiName = "update Decrypt", Description = "Update Decrypt")]
        public async Task<ActionResponse> Decrypt(ActionRequest arequest, ExpandoObject obj)
        {
            await Task.Delay(0);
            dynamic TObj = obj; var key = ((IDictionary<String, Object>)TObj)["Key"].ToString(); var i = ((IDictionary<String, Object>)TObj)["i"].ToString();
            string idecode = HttpUtility.UrlDecode(i);
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            // UrlDecode turns '+' into a space, so any '+' of the Base64 text that arrived
            // unescaped would be lost. Restoring them lets FromBase64String parse it: "ab+c" sent
            // raw decodes to "ab c" and is turned back into "ab+c". Bad Base64 throws
            // FormatException, and a wrong key or padding throws CryptographicException from
            // TransformFinalBlock. Neither is caught, so the exception escapes instead of
            // producing an error response.
            byte[] toEncryptArray = Convert.FromBase64String(idecode.Replace(' ', '+'));
            using RijndaelManaged rDel = new RijndaelManaged();
            // RijndaelManaged defaults to a 128-bit block and PKCS7 padding, which matches what
            // AESEncrypt produces. The key must be 16, 24 or 32 bytes long.
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            using ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            var decrypted = UTF8Encoding.UTF8.GetString(resultArray).ToString();
            return ActionResponse.CreateSuccessResponse("", decrypted);
        }
        #endregion 


        #region updatepaymentstatus
        /// <summary>
        /// Handles the gateway's status callback. Every listed field must be present and non-null,
        /// or its ToString throws. BRN, CID, STC and VER are parsed with the current culture and
        /// throw FormatException on bad text. Nothing is written unless the checksum matches.
        /// </summary>
        [ActionMethod(AppName = "calbetra", PackageName = "galmelio", ModuleName = "payments",  UniqueName = "galmelio_transact_payments_updatepaymentstatus", MethodName = "updatepaymentstatus", ApiName = "updatepaymentstatus", Description = "update payment status")]

        public async Task<ActionResponse> UpdatePaymentStatus(ActionRequest arequest, ExpandoObject obj)
        {
            // Shares the action's transaction and identity, so the later read-back runs under the
            // same context as the update.
            SelectRequest sRequest = new SelectRequest(arequest.Transaction)
            {
                Identity = arequest.Identity
            }
            ;
            dynamic TObj = obj;
            var RID = ((IDictionary<String, Object>)TObj)["RID"].ToString();
            var RMK = ((IDictionary<String, Object>)TObj)["RMK"].ToString();
            var PMD = ((IDictionary<String, Object>)TObj)["PMD"].ToString();
            var CNY = ((IDictionary<String, Object>)TObj)["CNY"].ToString();
            var TRN = ((IDictionary<String, Object>)TObj)["TRN"].ToString();
            var TYP = ((IDictionary<String, Object>)TObj)["TYP"].ToString();
            long BRN = Convert.ToInt64(((IDictionary<String, Object>)TObj)["BRN"].ToString());
            int CID = Convert.ToInt32(((IDictionary<String, Object>)TObj)["CID"].ToString());
            int STC = Convert.ToInt32(((IDictionary<String, Object>)TObj)["STC"].ToString());
            decimal VER = Convert.ToDecimal(((IDictionary<String, Object>)TObj)["VER"].ToString());
            // When TET is empty, the current local time is formatted and parsed again, which drops
            // fractions of a second.
            DateTime TET = !string.IsNullOrEmpty(((IDictionary<String, Object>)TObj)["TET"].ToString()) ? Convert.ToDateTime(((IDictionary<String, Object>)TObj)["TET"].ToString()) : Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            var CKS = ((IDictionary<String, Object>)TObj)["CKS"].ToString();
            // The checksum input joins the fixed prefix, RID, TRN, STC, RMK and the fixed suffix
            // in that order. STC is an int by this point, so a sent "07" is hashed as "7". A
            // mismatch returns error 417 before any row changes.
            if (CKS != await ComputeSha256Hash("YOUR_MERCHANT_ID" + RID + TRN + STC + RMK + "YOUR_CHECKSUM_KEY"))
                return ActionResponse.CreateErrorResponse("417", "Invalid checksum");
            // RMK maps "success" to 1, "pending" to 2 and "failure" to 3, matching case exactly.
            // Any other text, such as "Success", leaves 0, and that 0 is still written.
            int paymentStatusId = 0;
            if (RMK == "success")
            {
                paymentStatusId = 1;
            }
            else if (RMK == "pending")
            {
                paymentStatusId = 2;
            }
            else if (RMK == "failure")
            {
                paymentStatusId = 3;
            }


            // Writes the gateway fields to every row whose referenceid equals RID. The numeric BRN
            // is stored as referencenumber.
            var update = new Update("galmeliotransact_sprlpayments")
               .Values(new Dictionary<string, object>
               {
                  {"Paymentstatusid",paymentStatusId},
                  {"paymentmode",PMD},
                  {"referencenumber",BRN},
                  {"corporateid",CID},
                  {"currencytype",CNY},
                  {"paymentstatuscode",STC},
                  {"transactiondatetime",TET},
                  {"transactionid",TRN},
                  {"gatewayversion",VER},
                  {"gatewaytype",TYP},
               })
               .Where(Exp.Eq("referenceid", RID));
            ActionResponse response = await _repository.ExecuteAsync(arequest, update);


            // Only a successful update with status 1 books a payment; pending and failed results
            // are only recorded. The method returns the update response unless booking fails, in
            // which case the booking error is returned.
            if (response.Status == ResponseStatus.Success && paymentStatusId == 1)
            {
                var select = new Select()
                    .AllColumns()
                    .From("galmeliotransact_sprlpayments")
                    .Where("referenceid", RID);
                // Supplies the value for the referenceid condition. If no row comes back, nothing
                // is booked and the update response stands.
                var parameters = new List<Parameter>();
                parameters.Add(new Parameter("referenceid", RID));
                DataTable dt = await GetDataTableAsync(sRequest, select, parameters);
                if (dt.Rows.Count > 0)
                {
                    ActionResponse res = await SavePaymentByGateWay(arequest, dt);
                    if (res.Status != ResponseStatus.Success)
                        return res;
                }
            }

            return response;
        }

        #endregion


        #region SavePaymentByGateWay
        /// <summary>
        /// Books a gateway payment from the first row of dt only. StartedLocal is true only when
        /// this call began the transaction, so commit and rollback happen only then, and a caller's
        /// own transaction is left for the caller to finish.
        /// </summary>
        public async Task<ActionResponse> SavePaymentByGateWay(ActionRequest arequest, DataTable dt)
        {
            using (var requestTrans = await arequest.BeginTransactionAsync())
            {


                SelectRequest sRequest = new SelectRequest(arequest.Transaction)
                {
                    Identity = arequest.Identity
                };
                var dbcon = DependencyConfig.Resolve<IDbContext>();
                ILedgerManager _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                IOrgContactManager _orgContactManager = DependencyConfig.Resolve<IOrgContactManager>();
                Galmelio.Transact.Payments.Managers.IPaymentManager _PaymentManager = DependencyConfig.Resolve<Galmelio.Transact.Payments.Managers.IPaymentManager>();
                var totalAmount = Convert.ToDecimal(dt.Rows[0]["paymentamount"].ToString());
                var transactionDateTime = Convert.ToDateTime(dt.Rows[0]["transactiondatetime"].ToString());
                var calbetraPaymentId = Convert.ToInt64(dt.Rows[0]["sprlpaymentid"].ToString());
                var transactionId = (dt.Rows[0]["transactionid"].ToString());
                long installedAppId = Convert.ToInt64(dt.Rows[0]["installedappid"].ToString());
                var versionguId = (dt.Rows[0]["versionguid"].ToString());
                ///get org contactinfo
                long userId = sRequest.Identity.UserId;
                // The organization contact is looked up by the signed-in user's id, and its
                // OrganizationId is used to find the first ledger. A null Result would throw here.
                Unibase.Platform.Data.SelectResponse<Galmelio.CRM.Contacts.Infos.OrgContact> orgContactRes = await _orgContactManager.GetOrgContactAsync(sRequest, userId);
                long contactId = orgContactRes.Result.OrganizationId;
                // The branch comes from the identity's "branchid" setting and falls back to 0 when
                // settings or that setting are absent.
                long branchid = sRequest.Identity.Settings != null && sRequest.Identity.GetSetting("branchid") != null ? Convert.ToInt64(sRequest.Identity.GetSetting("branchid").SettingValue) : 0;
                int journalTypeId = 6;//journaltypeId6=payment
                                      ///Get Firest Ladger ID 
                Unibase.Platform.Data.SelectResponse<Galmelio.Transact.Accounting.Infos.Ledger> ledgerInfo = await _ledgerManager.GetLedgerByContactIdAsync(sRequest, contactId);
                long firstLedgerId = ledgerInfo.Result.LedgerId;
                ///Get Second Ladger ID by  branchId and journaltypeId=Payment(6)
                string sql = new Select("galmeliotransact_paymentseries")
                                                      .AllColumns()
                                                      .Where("journaltypeid", journalTypeId)
                                                      .Where("branchid", branchid).ToString();
                // Fills the journaltypeid and branchid conditions of the payment-series query. The
                // first matching row supplies secondLedgerId, and an empty table throws
                // IndexOutOfRangeException.
                var parameters1 = new List<Parameter>();
                parameters1.Add(new Parameter("journaltypeid", journalTypeId));
                parameters1.Add(new Parameter("branchid", branchid));
                DataTable paymentseriesdt = await dbcon.GetTableAsync(GetConnectionAsync(arequest), sql, InstructionType.Select, parameters1);
                long secondLedgerId = Convert.ToInt64(paymentseriesdt.Rows[0]["ledgerid"].ToString());

                /////Get Invoice Info
                string invsql = new Select("galmeliotransact_sprlpaymentitems")
                                                      .AllColumns()
                                                      .Where("sprlpaymentid", calbetraPaymentId).ToString();
                var invparameters = new List<Parameter>();
                invparameters.Add(new Parameter("sprlpaymentid", calbetraPaymentId));
                DataTable invdt = await dbcon.GetTableAsync(GetConnectionAsync(arequest), invsql, InstructionType.Select, invparameters);
                // Field<long> requires invoiceid to be a non-null Int64 column, or it throws
                // InvalidCastException. Every item's invoice goes into the payment, but only the
                // first item's invoiceid has its stage updated. Having no items throws when
                // Rows[0] is read.
                var invoiceIds = invdt.AsEnumerable().Select(r => r.Field<long>("invoiceid")).ToList();
                var invoiceid = Convert.ToInt64(invdt.Rows[0]["invoiceid"].ToString());


                ///Assign value to Payment 

                Galmelio.Transact.Payments.Requests.Payment Paymentreq = new Galmelio.Transact.Payments.Requests.Payment()
                {
                    PaymentTypeId = 1,
                    InvoiceIds = invoiceIds,
                    PaymentModeId = 3,
                    RefNo = transactionId.ToString(),
                    RefDate = transactionDateTime,
                    BankRefNo = "",
                    BankRefDate = transactionDateTime,
                    BranchId = branchid,
                    BankBranch = "",
                    PaymentAmount = totalAmount,
                    RefId = versionguId
                };

                // The request built above carries constant PaymentTypeId 1 and PaymentModeId 3,
                // uses the gateway transaction id as RefNo, the row's versionguid as RefId, and
                // the row's paymentamount as the amount.
                ActionResponse updateStage = new ActionResponse(); /// Initial
                // On failure, the rollback happens here and the error is copied into updateStage.
                // The final check then sees a failure and does not commit.
                ActionResponse<Galmelio.Transact.Payments.Infos.Payment> savePaymentResponse = await SaveCALBETRAPaymentAsync(arequest, Paymentreq);
                if (savePaymentResponse.Status == ResponseStatus.Failure)
                {
                    if (requestTrans.StartedLocal) await arequest.RollbackTransactionAsync();
                    updateStage = ActionResponse.CreateErrorResponse(savePaymentResponse.Code, savePaymentResponse.Message);
                }
                /// Optional
                if (savePaymentResponse.Status == ResponseStatus.Success)
                    updateStage = await _PaymentManager.UpdatePaymentStageAsync(arequest, invoiceid, true);
                // The outcome rests on updateStage, so a failed stage update also rolls back the
                // payment just saved in the same transaction. The caller receives the stage
                // response, not the save response.
                if (updateStage.Status == ResponseStatus.Failure)
                {
                    if (requestTrans.StartedLocal) await arequest.RollbackTransactionAsync();
                }
                else
                {
                    if (requestTrans.StartedLocal) await arequest.CommitTransactionAsync();
                }
                return updateStage;
            }
        }

        #endregion

        #region GetDuesComponentData [ Internal Method ]

        /// <summary>
        /// For each invoice id, in order, it loads the invoice and its journal allocations and
        /// finds the payment-term item for the days elapsed, then adds one DueAgainstInvoice
        /// credit. The first invoice or allocation list that is not found aborts the whole call
        /// with error "1". An empty id list returns success with an empty list.
        /// </summary>
        public async Task<SelectResponse<List<Galmelio.Transact.Accounting.Requests.JournalAlloc>>> GetDuesComponentDataAsync(SelectRequest srequest, List<long> InvoiceIds)
        {
            List<Galmelio.Transact.Accounting.Requests.JournalAlloc> dueList = new List<Galmelio.Transact.Accounting.Requests.JournalAlloc>();
            IInvoiceManager _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            IVoucherManager _voucherManager = DependencyConfig.Resolve<IVoucherManager>();
            IPaymentTermManager _paymentTermManager = DependencyConfig.Resolve<IPaymentTermManager>();
            long contactId = 0;
            long orgContactId = 0;

            foreach (long InvoiceId in InvoiceIds)
            {
                SelectResponse<Invoice> invoiceInfo = await _invoiceManager.GetInvoiceAsync(srequest, InvoiceId);
                if (invoiceInfo.Result == null)
                {
                    return SelectResponse<List<Galmelio.Transact.Accounting.Requests.JournalAlloc>>.CreateErrorResponse("1", "Invoice not found.");

                }

                contactId = invoiceInfo.Result.ContactId;
                orgContactId = invoiceInfo.Result.OrgContactId;
                long lobId = invoiceInfo.Result.LobId;

                SelectResponse<List<Galmelio.Transact.Accounting.Infos.JournalAlloc>> invoiceAllocs = await _voucherManager.GetJournalAllocsAsync(srequest, InvoiceId);
                if (invoiceAllocs.Result == null)
                {
                    return SelectResponse<List<Galmelio.Transact.Accounting.Requests.JournalAlloc>>.CreateErrorResponse("1", "Invoice not found.");

                }

                decimal discountamount = new decimal();
                var TentativebillingDate = DateTime.Now;
                // Counts whole days from the invoice date to now. The date is round-tripped
                // through a string, so parsing depends on the culture, and a future-dated invoice
                // gives a negative count.
                var days = (TentativebillingDate).Subtract(Convert.ToDateTime(invoiceInfo.Result.InvoiceDate.ToString())).Days;
                SelectResponse<PaymentTerm> pterm = await _paymentTermManager.GetPaymentTermAsync(srequest, invoiceInfo.Result.PaymentTermId);
                SelectResponse<PaymentTermItem> appliedpti = await _paymentTermManager.GetPaymentTermItemAsync(srequest, invoiceInfo.Result.PaymentTermId, days);
                var TotalAmount = invoiceInfo.Result.TotalAmount;
                var paidamount = invoiceInfo.Result.PaidAmount;
                var clearanceamount = invoiceInfo.Result.ClearanceAmount;
                var assessableamount = invoiceInfo.Result.AssessableAmount;
                var DueDate = invoiceInfo.Result.DueDate;
                // Outstanding amount is total less paid and cleared; for example, 1000 - (300 +
                // 200) = 500.
                var remainingAmount = TotalAmount - (paidamount + clearanceamount);
                // If the term or the applied item is missing, the discount stays 0 and the full
                // invoice amount is credited.
                if (appliedpti.Result != null && pterm.Result != null)
                {
                    if (!appliedpti.Result.EnableAging)
                    {
                        // DueTypeId 1 takes LateFee as a percentage of the assessable amount when
                        // ApplyOnAmount is set, otherwise of the outstanding amount; 2 percent of
                        // 500 gives 10. DueTypeId 2 uses LateFee as a flat amount, and any other
                        // type leaves 0.
                        if (appliedpti.Result.DueTypeId == 1)
                            discountamount = ((pterm.Result.ApplyOnAmount) ? (appliedpti.Result.LateFee * assessableamount / 100) : (appliedpti.Result.LateFee * remainingAmount / 100));
                        else if (appliedpti.Result.DueTypeId == 2)
                        {
                            discountamount = appliedpti.Result.LateFee;
                        }
                    }
                    else
                    {
                        // With aging, LateFee is treated as a yearly percentage spread over 365
                        // days for the days left in LateTenure. For LateTenure 30, 10 days
                        // elapsed, LateFee 12 and 500 outstanding, the result is 20*12*500/36500 =
                        // 3.2876. Otherwise the days are recounted from DueDate instead of the
                        // invoice date.
                        if (appliedpti.Result.LateFee > 0)
                            discountamount = ((appliedpti.Result.LateTenure - days) * appliedpti.Result.LateFee * remainingAmount / 36500);
                        else
                        {
                            days = DateTime.Now.Subtract(DueDate).Days;
                            discountamount = (days * appliedpti.Result.LateFee * remainingAmount / 36500);
                        }
                    }
                    // Math.Round defaults to banker's rounding, so 3.2876 becomes 3.29 while 2.345
                    // becomes 2.34.
                    discountamount = Math.Round(discountamount, 2);
                }
                // The invoice's allocation with AllocTypeId 1 gives the invoice amount as debit
                // plus credit. One must exist, because Find returns null otherwise and the next
                // line throws.
                Galmelio.Transact.Accounting.Infos.JournalAlloc adjAlloc = invoiceAllocs.Result.Find(x => x.AllocTypeId == 1);
                decimal invoiceAmt = adjAlloc.Debit + adjAlloc.Credit;
                // Credits the invoice amount less the discount, so 1000 - 3.29 gives 996.71. The
                // allocation is linked back to the invoice allocation through RefAllocId, and no
                // TDS is deducted.
                dueList.Add(new Galmelio.Transact.Accounting.Requests.JournalAlloc()
                {
                    JournalAllocId = 0,
                    Credit = invoiceAmt - discountamount,
                    RefAllocId = adjAlloc.JournalAllocId,
                    AllocType = JournalAllocType.DueAgainstInvoice,
                    AllocTypeId = (int)JournalAllocType.DueAgainstInvoice,
                    Discount = discountamount,
                    TDSAmount = 0
                });
            }



            // The count equals the number of invoice ids, because each one adds exactly one
            // allocation.
            return SelectResponse<List<Galmelio.Transact.Accounting.Requests.JournalAlloc>>.CreateSuccessResponse("Dues Component", dueList, dueList.Count);
        }


        #endregion

        #endregion
    }
}
