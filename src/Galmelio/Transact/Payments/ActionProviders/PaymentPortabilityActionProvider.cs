/*
 * Prepares a portability payment before the PaymentPortability action runs. It resolves the
 * customer's ledger from the contact's full name, converts each submitted payment into a
 * JournalEntry and checks its cheque details, then adds a credit receipt entry for the total
 * amount. When a loan number is present, it also reads the loan's debit journal and earlier
 * payment-adjustment allocations to build allocation records. The entries are put back on
 * request.Data as PaymentPortabilityPostData, so later code handling the same request sees the
 * post data instead of the submitted form. Failures inside the main block are logged under the
 * request id and returned as a warning.
 */
using Galmelio.CRM.Contacts.Enums;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Paybacks.Repay.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Payments.Managers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Logging;
using Unibase.Platform.Managers;
using Unibase.Platform.Managers.Forms;
using Unibase.Platform.Managers.Objects;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Payments.Enums;
using Galmelio.CRM.Companies.Managers;
using Unibase.Data.Sql;
using Unibase.Platform.Managers.Arguments;
using Unibase.Platform.Organizations.Managers;
using Unibase.Platform.Rules.Managers;
using Unibase.Platform.Security.Managers;
using Unibase.Platform.Objects;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public partial class PaymentPortabilityActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.PaymentPortabilityActionProvider";

        public string FormActionName => "PaymentPortability";

        public string Description => "PaymentPortability ActionProvider";

        public int ActionType => 1;

        /// <summary>
        /// The provider's own key is the pre-action key, while AppliedApps ties it to the
        /// PaymentPortability action it runs in front of.
        /// </summary>
        public UniqueKey UniqueId => Actions.PaymentPortabilityPreAction;

        /// <summary>
        /// A new single-item list is built on every read, so callers cannot change the stored set.
        /// </summary>
        public List<UniqueKey> AppliedApps { get { return new List<UniqueKey>() { Actions.PaymentPortability }; } }
        /// <summary>
        /// Reads Branch and Contactid from the query and totalAmount, Payments, LanNo and
        /// CustomerId from the dynamic request data. It returns a warning for empty data, unknown
        /// payment modes or incomplete cheques, and otherwise a response whose Data holds a
        /// serialized result.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // This parse sits outside the try, so a missing or non-numeric Branch throws to the
            // caller instead of becoming a warning.
            var branchId = long.Parse(request.Query["Branch"].ToString());
            dynamic totalAmount = null;
            var spanId = request.RequestId;
            // result keeps a reference to the submitted data object, so writes through it after
            // request.Data is replaced still land on that original object.
            dynamic result = request.Data;
            List<DocParameter> paymentParameters = new List<DocParameter>();

            try
            {
                #region Payment entries
                var vouchermanager = request.Services.GetService(typeof(IVoucherManager)) as IVoucherManager;
                dynamic paymentModeTemplateList1 =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(request.Data.ToString(Newtonsoft.Json.Formatting.None));



                var contactmanager = request.Services.GetService(typeof(Galmelio.CRM.Contacts.Managers.IContactManager)) as Galmelio.CRM.Contacts.Managers.IContactManager;
                var ledgermanager =
                    request.Services.GetService(typeof(ILedgerManager)) as ILedgerManager;

                var response = new FormActionResponse();

                var paymentmanager = request.Services.GetService(typeof(IPaymentManager)) as IPaymentManager;
                var companyManager = request.Services.GetService(typeof(ICompanyManager)) as ICompanyManager;
                var calbetraContactManager = request.Services.GetService(typeof(CALBETRA.Managers.IContactManager)) as CALBETRA.Managers.IContactManager;
                //Get ledger name
                var crmResponse = await contactmanager.Select(new SelectRequest("CRMCoreContact.Id", request.Query["Contactid"]) { PageSize = 1 });
                // The ledger lookup below matches on Name, so a ledger named exactly like the
                // contact's full name has to exist.
                string ledgerName = crmResponse.Data.FullName;


                // This check runs after the contact query, so even an empty request performs that
                // lookup first.
                if (!(request.Data is ExpandoObject) || ((ExpandoObject)request.Data).Any() == false)
                    return new ActionResponse<FormActionResponse>(response) { ActionResponseType = ActionResponseType.Warning, Messages = new List<string>() { "Invalid Request" } };

                totalAmount = ((dynamic)request.Data).totalAmount;

                long ledgerId = (await ledgermanager.Select(new SelectRequest("Name", ledgerName) { Properties = "Id" })).Data.Id;

                int flag = 0;
                // The Payments array is turned back into JSON text and read as typed entries.
                // ConvertAll runs at once over every entry, so flag already reflects all of them
                // when it is checked below.
                List<JournalEntry> journalEntries = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JournalEntry>>((string)((dynamic)request.Data).Payments.ToString()).ConvertAll(x =>
                {
                    // Enum.Parse throws on a name that is not a PaymentMode member, and the catch
                    // block turns that into a warning carrying the exception message.
                    x.PaymentModeId = (int)Enum.Parse(typeof(PaymentMode), x.PortabilityPaymentModeName.ToString());
                    x.RefNo = x.RefNo;
                    x.PaymentId = x.PaymentId;

                    // An entry without its own amount takes the request total; for example,
                    // PaymentAmount 0 with totalAmount 2500 posts 2500.
                    x.PaymentAmount = x.PaymentAmount != 0 ? x.PaymentAmount : Convert.ToDecimal(totalAmount);
                    x.RefDate = Convert.ToDateTime(x.PortabilityRefDate);
                    x.IsIntegrationData = true;
                    if (x.PaymentModeId == (int)PaymentMode.Cheque) //cheque/DD
                    {
                        // A blank cheque date becomes null here and is then replaced with the
                        // current time below.
                        x.ChequeDate = string.IsNullOrEmpty(x.PortabilityChequeDate) ? null : Convert.ToDateTime(x.PortabilityChequeDate);
                        if (x.ChequeDate.ToString() == "")
                        {
                            var date = DateTime.Now;
                            x.ChequeDate = Convert.ToDateTime(date);
                        }

                        x.ChequeNo = x.ChequeNo;
                        x.BankBranch = x.BankBranch;
                        x.BankName = x.BankName;
                        x.BranchId = branchId;
                        // Within one entry only the first missing item (cheque number, then bank
                        // id, then bank branch) sets the code. flag is never reset, so one bad
                        // cheque entry fails the whole request.
                        if (x.ChequeNo.ToString() == "")
                        {
                            flag = 1;
                        }
                        else if (x.BankId == 0)
                        {
                            flag = 2;
                        }
                        else if (x.BankBranch.ToString() == "")
                        {
                            flag = 3;
                        }

                    }
                    return x;
                });
                // Every non-zero flag gives the same message, so the code value only separates
                // valid from invalid.
                if (flag != 0)
                    return new ActionResponse<FormActionResponse>(response) { ActionResponseType = ActionResponseType.Warning, Messages = new List<string>() { "Invalid Cheque Details" } };
                #endregion
                #region paymentAllocation
                List<JournalAlloc> journalAllocations = new List<JournalAlloc>();
                JournalAlloc journalAllocation = new JournalAlloc();

                SelectResponse paymentResponse = new SelectResponse();
                // Allocation records are built only when a loan number was submitted.
                if (result.LanNo != null)
                {
                    SelectRequest loanDebitSelect = new SelectRequest()
                    {
                        Properties = "Id,LedgerId,TransactionType,Amount",
                        Build = false,

                        Filters = new Exp("LanNo", result.LanNo)
                 .And("TransactionType", "Debit")
                 .And("LedgerId", ledgerId)
                 .And("EntryAllocType", "Transaction")
                 .And("IsDeleted", false)
                    };
                    // This fetches the loan's debit transaction journal on the customer's ledger,
                    // which the new adjustment allocation below points at.
                    SelectResponse<Galmelio.Transact.Accounting.Infos.Journal> loanDebitResponse = await vouchermanager.Select(loanDebitSelect);

                    SelectRequest paymentallocSelect = new SelectRequest()
                    {
                        Filters = new Exp("DrJournal.RefTransactionId", result.LanNo)
                          .And("LanNo", result.LanNo)
                          .And("IsDeleted", false)
                          .And("AllocType", EntrySettleType.PaymentAdjustment),

                    };
                    SelectResponse<List<Galmelio.Transact.Accounting.Infos.JournalAlloc>> paymentallocResponse = await vouchermanager.SelectJournalAllocation(paymentallocSelect);

                    // Earlier payment-adjustment allocations for this loan decide the path: if any
                    // exist, the credit-side allocations are copied; if not, one new adjustment is
                    // created.
                    if (paymentallocResponse.Data.Count > 0)
                    {
                        SelectRequest loanCreditSelect = new SelectRequest()
                        {
                            Filters = new Exp("CrJournal.RefTransactionId", result.LanNo)
                              .And("AllocType", EntrySettleType.PaymentAdjustment)
                              .And("IsDeleted", false)
                              .And("EntryAllocType", "Transaction")
                              .And("TransactionType", "Debit"),
                            Properties = "Id,DrJournalId,CrJournalId,Amount",

                        };
                        SelectResponse<List<Galmelio.Transact.Accounting.Infos.JournalAlloc>> loanCreditResponse = await vouchermanager.SelectJournalAllocation(loanCreditSelect);

                        // Each matching allocation is copied with its journal ids and amount,
                        // relabelled as a Payment allocation for this loan and borrower.
                        journalAllocations = loanCreditResponse.Data.ConvertAll(x => new JournalAlloc
                        {
                            LanNo = result.LanNo,
                            BorrowerContactCode = result.CustomerId,
                            AllocType = EntrySettleType.Payment,
                            CrJournalId = x.CrJournalId,
                            DrJournalId = x.DrJournalId,
                            Amount = x.Amount,
                            IsDeleted = false,
                            IsIntegrationData = true,
                        });
                    }
                    else
                    {
                        journalAllocation = new JournalAlloc()
                        {
                            LanNo = result.LanNo,
                            IsDeleted = false,
                            BorrowerContactCode = result.CustomerId,
                            DrJournalId = loanDebitResponse.Data.Id,
                            AllocType = EntrySettleType.PaymentAdjustment,
                            Amount = totalAmount > loanDebitResponse.Data.Amount ? loanDebitResponse.Data.Amount : totalAmount,
                            IsIntegrationData = true
                        };
                        journalAllocations.Add(journalAllocation);
                    }
                }
                #endregion

                #region Journal
                // Adds the receipt's credit side on the customer's ledger for the full total. The
                // submitted payments supply the other side of the journal.
                journalEntries.Add(new JournalEntry()
                {
                    LedgerId = ledgerId,
                    JournalType = JournalType.Receipt,
                    TransactionType = TransactionType.Credit,
                    LanNo = result.LanNo,
                    BorrowerCode = result.CustomerId,
                    AccountType = AccountType.None,
                    RefId = null,
                    IsIncomeExpense = false,
                    TransactionId = null,
                    RefNo = null,
                    CurrPaymentAmount = null,
                    AllocatedAmount = null,
                    IsIntegrationData = true,
                    PaymentAmount = totalAmount
                });
                #endregion


                #region payment save

                // Bundles the entries, an empty parameter list and the current data context path
                // as the data carried forward.
                PaymentPortabilityPostData postData = new PaymentPortabilityPostData();
                postData.JournalEntries = journalEntries;
                postData.Parameters = paymentParameters;
                postData.EntityAttribute = DataContext.Path;
                // From here on request.Data is the post data, not the submitted form.
                request.Data = postData;
                #endregion


                // paymentResponse is the SelectResponse created above and is not reassigned in
                // this method. Its serialized form becomes the response data.
                var serializedResponse = JsonConvert.SerializeObject(paymentResponse);

                response.Data = serializedResponse;

                // These writes go to the originally submitted data object through result, not to
                // the post data now on the request.
                result.Data = response.Data;
                result.Message = paymentResponse.Messages;
                result.PaymentResult = result.ToString();
                result.Status = paymentResponse.Status;
                result.ResponseType = paymentResponse.ResponseType;

                return new ActionResponse<FormActionResponse>(response);
            }
            catch (Exception ex)
            {
                // Logs under the request id with the request and current method, so the failure
                // can be traced back to this call.
                Logger.LogError(spanId, ex, request, System.Reflection.MethodBase.GetCurrentMethod());
                // The exception message goes back as a warning with no response data.
                return new ActionResponse<FormActionResponse>() { Messages = new List<string>() { ex.Message }, ActionResponseType = ActionResponseType.Warning };
            }
        }
    }
}
