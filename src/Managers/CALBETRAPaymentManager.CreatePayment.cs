/*
 * Creates a payment that settles an organisation's pending allocations for one payment number,
 * then posts the matching voucher and writes back the account's payment term. The steps run in a
 * fixed order. First it looks up the Payment app, its active form and its system form, then reads
 * the pending allocations and keeps those with something due. It then creates the payment, reads
 * back its journal allocations, voucher and series, builds a debit and a credit journal, updates
 * both series and creates the voucher for most orgs, and finally updates the payment term. Most
 * steps return early with the caller's request attached when a manager reports failure, and any
 * exception is logged and answered as a 500.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Series.Managers;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Transact.Payments.Requests;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using CALBETRA.Managers.Interfaces;
using Payment = Galmelio.Transact.Payments.Requests.Payment;
using PaymentInfo = Galmelio.Transact.Payments.Infos.Payment;
using SelectRequest = Unibase.Platform.Objects.Data.SelectRequest;
using ValueType = Unibase.Platform.Objects.Data.ValueType;

namespace CALBETRA.Managers;

internal partial class CALBETRAPaymentManager : BaseManager, ISPRLPaymentManager
{
    /// <summary>
    /// Answers the created payment on success. Failed form and allocation lookups report NotFound,
    /// later manager failures pass on that call's own status, text and error type, and every error
    /// response carries paymentReq as AdditionalInfo.
    /// </summary>
    async Task<ActionResponse<PaymentInfo>> CreatePayment(ActionRequest request, Payment paymentReq)
    {
        try
        {
            // Every manager is taken from the request itself, and each call below receives
            // request.Copy of a request built for that step.
            var formManager = request.Get<IFormManager>();
            var invoiceManager = request.Get<IInvoiceManager>();
            var appManager = request.Get<IAppManager>();
            var seriesManager = request.Get<ISeriesManager>();
            var paymentManager = request.Get<IPaymentManager>();
            var paymentTermManager = request.Get<IPaymentTermManager>();

            // Fetch AppId for Payment
            SelectRequest selectRequest = new SelectRequest()
            {
                Filter = new
                {
                    Name = "Payment",
                    Type = EntityTypes.Model
                },
                Columns = new()
                {
                    new SelectColumn()
                    {
                        Name = "Id"
                    }
                },
                Take = 1
            };

            // Only the first row's Id is used. An empty result makes the First calls below throw,
            // which ends in the catch as a 500.
            var appIdRes = await appManager.Select(request.Copy(selectRequest));

            // Fetch Active Payment Form
            SelectRequest formSelect = new SelectRequest()
            {
                Filter = new
                {
                    AppId = appIdRes.Result.First().Id,
                    IsActive = true,
                },
                Columns = new()
                {
                    new SelectColumn()
                    {
                        Name = "Id"
                    }
                },
                Take = 1,
                IncludeProperties = true,
                IncludeStates = true
            };

            // IsActive with Take 1 picks a single active form for the app. Its id and the whole
            // form go into the payment request.
            var erpFormRes = await formManager.Select(request.Copy(formSelect));

            // Only the status is tested here, so a successful but empty result throws later at
            // First and lands in the catch.
            if (erpFormRes.Status != System.Net.HttpStatusCode.OK)
            {
                return new ActionResponse<PaymentInfo>()
                {
                    Status = System.Net.HttpStatusCode.NotFound,
                    StatusText = $"No Active Payment Form Found for Merchant {(string)request.Org._Id}.",
                    ErrorType = ApiErrorCode.DataValidationError,
                    AdditionalInfo = paymentReq
                };
            }

            // Fetch System Payment Form
            formSelect = new SelectRequest()
            {
                Filter = new
                {
                    AppId = appIdRes.Result.First().Id,
                    IsActive = true,
                    IsSystemForm = true
                },
                Columns = new()
                {
                    new SelectColumn()
                    {
                        Name = "Id"
                    }
                },
                Take = 1,
                IncludeProperties = true,
                IncludeStates = true
            };

            // Same app, narrowed to the system form. This form, not the active one, is the one
            // given to the voucher request.
            var systemFormRes = await formManager.Select(request.Copy(formSelect));

            if (systemFormRes.Status != System.Net.HttpStatusCode.OK)
            {
                return new ActionResponse<PaymentInfo>()
                {
                    Status = System.Net.HttpStatusCode.NotFound,
                    StatusText = $"No Active Payment Form Found for Merchant {(string)request.Org._Id}.",
                    ErrorType = ApiErrorCode.DataValidationError,
                    AdditionalInfo = paymentReq
                };
            }

            // Fetch allocations
            SelectRequest allocRequest = new SelectRequest()
            {
                Filter = new
                {
                    paymentReq.Number,
                    Status = AllocationStatus.Pending,
                    ApplyPayment = true
                },
                Columns = new()
                {
                    new SelectColumn()
                    {
                        Name = "Id"
                    },
                    new SelectColumn()
                    {
                        Name = "AmountDue"
                    },
                    new SelectColumn()
                    {
                        Name = "Status"
                    },
                    new SelectColumn()
                    {
                        Name = "Invoice",
                        Columns = new()
                        {
                            new SelectColumn()
                            {
                                Name = "Id"
                            },
                            new SelectColumn()
                            {
                                Name = "AmountDue"
                            },
                            new SelectColumn()
                            {
                                Name = "Status"
                            },
                            new SelectColumn()
                            {
                                Name = "Account",
                                Columns = new()
                                {
                                    new SelectColumn()
                                    {
                                        Name = "Id"
                                    },
                                    new SelectColumn()
                                    {
                                        Name = "AccountName"
                                    }
                                }
                            }
                        }
                    }
                },
                Skip = 0,
                Take = 30
            };

            // Reads at most the first 30 pending allocations for paymentReq.Number that are marked
            // ApplyPayment, with their invoice and its account nested. Any rows beyond 30 are not
            // paid by this call.
            var allocRequestRes = await invoiceManager.SelectAllocation(request.Copy(allocRequest));

            if (allocRequestRes.Status != System.Net.HttpStatusCode.OK)
            {
                return new ActionResponse<PaymentInfo>()
                {
                    Status = System.Net.HttpStatusCode.NotFound,
                    StatusText = $"No Allocation Request Found.",
                    ErrorType = ApiErrorCode.DataValidationError,
                    AdditionalInfo = paymentReq
                };
            }

            // The query is deferred and is evaluated again at each use (Any, FirstOrDefault,
            // foreach). It keeps rows with AmountDue above zero, so amounts 100, 0 and -5 leave
            // only the 100 row.
            var validatedAllocation = from alloc in allocRequestRes.Result
                                      where alloc.AmountDue > decimal.Zero
                                      select alloc;

            // With nothing due, the method answers NotFound and creates nothing.
            if (validatedAllocation.Any())
            {
                // Columns are aliased to Account property names so ExecuteReader can map them, and
                // the org id is bound as parameter @0. When no row matches, account is null and
                // the currency lookup below throws.
                var account = (from sql in request.Sql.ExecuteReader<Account>(
                    $"SELECT ACCT_ID '{nameof(Account.Id)}', ACCT_NAME '{nameof(Account.AccountName)}', ACCT_PrefCURR '{nameof(Account.PreferredCurrency)}' FROM SYSTBL_PTN WHERE ACCT_ID = @0",
                    ("0", request.Org._Id)) select sql).FirstOrDefault();

                // The number comes from the helper keyed by PaymentNumber_ plus the org id, and
                // ValidTill uses the due date of the first payable allocation's invoice. Base and
                // transaction amounts are both paymentReq.Amount, or 0 when it is null, in the
                // account's preferred currency.
                var paymentRequest = new PaymentRequest
                {
                    MerchantId = (string)request.Org._Id,
                    userId = (string)request.User._Id,
                    FormId = (string)erpFormRes.Result.First().Id,
                    Form = erpFormRes.Result.First(),
                    Payment = new Payment()
                    {
                        Number = PaymentOpHelper.PaymentNumberInsertAutomatic(request, $"PaymentNumber_{(string)request.Org._Id}"),
                        Date = TimeHelper.ConvertToTimestamp(DateTime.UtcNow),
                        Source = PaymentSourceType.Localonly,
                        ValidTill = GetTimeStamp(TimeHelper.ConvertToString(validatedAllocation.FirstOrDefault().Invoice.DueDate).ToString()),
                        PaymentMode = paymentReq.PaymentMode,
                        TransactionReference = paymentReq.TransactionReference,
                        DepositTo = paymentReq.DepositTo,
                        AmountReceived = paymentReq.Amount,
                        Amount = new()
                        {
                            BaseCurrAmount = paymentReq.Amount ?? 0,
                            BaseCurrCode = (string)account.PreferredCurrency._Id,
                            TransCurrAmount = paymentReq.Amount ?? 0,
                            TransCurrCode = (string)account.PreferredCurrency._Id
                        },
                        PaymentTerm = paymentReq.PaymentTerm,
                        InlineInvoices = new(),
                        InlineAdvances = new(),
                        AllocationInline = new()
                    },
                    AdditionalHeaders = request.AdditionalHeaders
                };

                // Each payable row becomes one inline allocation that pays its full AmountDue and
                // carries the allocation id as TransactionReference. Rows due 100 and 40 give
                // allocations of 100 and 40, whatever AmountReceived holds.
                foreach (var alloc in validatedAllocation)
                {
                    var finalAlloc = new InlineAllocation()
                    {
                        Invoice = new()
                        {
                            Id = (string)alloc.Invoice._Id,
                            Account = new()
                            {
                                Id = (string)alloc.Invoice.Account._Id,
                            }
                        },
                        Allocation = new()
                        {
                            AmountToPay = alloc.AmountDue
                        },
                        TransactionReference = (string)alloc._Id
                    };
                    paymentRequest.Payment.AllocationInline.Add(finalAlloc);
                }

                // Anything other than Created is passed back as the manager reported it. From this
                // point on, a failing step returns an error while the payment already exists.
                var paymentRes = await paymentManager.Create(request.Copy(paymentRequest));

                if (paymentRes.Status != System.Net.HttpStatusCode.Created)
                {
                    return new ActionResponse<PaymentInfo>()
                    {
                        Status = paymentRes.Status,
                        StatusText = paymentRes.StatusText,
                        ErrorType = paymentRes.ErrorType,
                        AdditionalInfo = paymentReq
                    };
                }

                // Journal Allocation
                var journalAllocrequest = new SelectRequest()
                {
                    Filter = new Dictionary<string, object>
                    {
                        ["CompositeKey@"] = (string)paymentRes.Result.VoucherKey._Id,
                        ["Type"] = EntityTypes.JournalAlloc
                    },
                    Columns = new()
                    {
                        new SelectColumn()
                        {
                            Name = "Id"
                        },
                        new SelectColumn()
                        {
                            Name = "Order"
                        },
                        new SelectColumn()
                        {
                            Name = "ValueType"
                        },
                        new SelectColumn()
                        {
                            Name = "AllocationOrder"
                        },
                        new SelectColumn()
                        {
                            Name = "JournalEntry",
                            Columns = new()
                            {
                                new SelectColumn()
                                {
                                    Name = "Id"
                                },
                                new SelectColumn()
                                {
                                    Name = "Account",
                                    Columns = new()
                                    {
                                        new SelectColumn()
                                        {
                                            Name = "Id"
                                        },
                                        new SelectColumn()
                                        {
                                            Name = "AccountName"
                                        },
                                        new SelectColumn()
                                        {
                                            Name = "ArAp",
                                            Columns = new()
                                            {
                                                new SelectColumn()
                                                {
                                                    Name = "Id"
                                                },
                                                new SelectColumn()
                                                {
                                                    Name = "ArApName"
                                                },
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    },
                    Take = 32
                };

                // Journal allocations are filtered by the new payment's voucher key through the
                // CompositeKey@ filter name. Up to 32 rows come back with their journal entry,
                // account and ArAp details.
                var journalAllocRes = await paymentManager.SelectJournalAlloc(request.Copy(journalAllocrequest));

                if (journalAllocRes.Status != System.Net.HttpStatusCode.OK)
                {
                    return new ActionResponse<PaymentInfo>()
                    {
                        Status = journalAllocRes.Status,
                        StatusText = journalAllocRes.StatusText,
                        ErrorType = journalAllocRes.ErrorType,
                        AdditionalInfo = paymentReq
                    };
                }

                // Fetch Voucher to get Id
                SelectRequest voucherRequest = new SelectRequest()
                {
                    Filter = new
                    {
                        PrimaryKey = (string)paymentRes.Result.VoucherKey._Id,
                        Type = EntityTypes.Voucher
                    },
                    Columns = new()
                    {
                        new SelectColumn()
                        {
                            Name = "JournalEntries",
                            Columns = new()
                            {
                                new SelectColumn()
                                {
                                    Name = "Id"
                                },
                                new SelectColumn()
                                {
                                    Name = "Number"
                                },
                                new SelectColumn()
                                {
                                    Name = "Account",
                                    Columns = new()
                                    {
                                        new SelectColumn()
                                        {
                                            Name = "Id"
                                        },
                                        new SelectColumn()
                                        {
                                            Name = "AccountName"
                                        }
                                    }
                                }
                            }
                        },
                        new SelectColumn()
                        {
                            Name = "Id"
                        }
                    }
                };

                // The voucher is looked up with that same key as PrimaryKey. Only its id and its
                // journal entries with their accounts are requested.
                var voucherRes = await paymentManager.SelectVoucher(request.Copy(voucherRequest));

                if (voucherRes.Status != System.Net.HttpStatusCode.OK)
                {
                    return new ActionResponse<PaymentInfo>()
                    {
                        Status = voucherRes.Status,
                        StatusText = voucherRes.StatusText,
                        ErrorType = voucherRes.ErrorType,
                        AdditionalInfo = paymentReq
                    };
                }

                // Fetch series id
                var paymentSeriesRequest = new SelectRequest()
                {
                    Filter = new Dictionary<string, object>
                    {
                        ["Payment.AppId"] = (string)appIdRes.Result.First().Id,
                        ["IsActive"] = true
                    },
                    Sort = new Sortings
                    {
                        ["_d"] = Order.Descending
                    },
                    Columns = new()
                    {
                        new SelectColumn()
                        {
                            Name = "Id"
                        }
                    },
                    Take = 1
                };

                // Picks the newest active payment series for the app by sorting _d descending. Its
                // id is used later only for orgs that take the series-update branch.
                var paymentSeriesRes = await seriesManager.SelectPaymentSeries(request.Copy(paymentSeriesRequest));

                if (paymentSeriesRes.Status != System.Net.HttpStatusCode.OK)
                {
                    return new ActionResponse<PaymentInfo>()
                    {
                        Status = paymentSeriesRes.Status,
                        StatusText = paymentSeriesRes.StatusText,
                        ErrorType = paymentSeriesRes.ErrorType,
                        AdditionalInfo = paymentReq
                    };
                }

                // Only the first voucher is used. Its entries are picked by the Type text Debit
                // and Credit, and a missing entry makes the lines below throw into the catch.
                var currentJournalEntry = voucherRes.Result.First().JournalEntries;

                var debitEntry = currentJournalEntry.Find(x => (string)x.Type == "Debit");
                var creditEntry = currentJournalEntry.Find(x => (string)x.Type == "Credit");

                // Each entry is paired with the journal allocation whose JournalEntry id matches
                // its own.
                var debitJournalAlloc = journalAllocRes.Result.Find(x => x.JournalEntry._Id == debitEntry._Id);
                var creditJournalAlloc = journalAllocRes.Result.Find(x => x.JournalEntry._Id == creditEntry._Id);

                debitEntry.Id = debitEntry._Id;
                creditEntry.Id = creditEntry._Id;

                debitJournalAlloc.Id = debitJournalAlloc._Id;
                creditJournalAlloc.Id = creditJournalAlloc._Id;
                // The credit side takes the debit side's value type: Amount stays Amount and any
                // other text becomes Quantity. Both quantities are then set to 0 before mapping.
                creditJournalAlloc.ValueType = (string)debitJournalAlloc.ValueType == "Amount" ? ValueType.Amount : ValueType.Quantity;
                creditJournalAlloc.Quantity = new() { Quantity = 0 };
                debitJournalAlloc.Quantity = new() { Quantity = 0 };

                var debitJournal = JournalRequest.
                    MapToJournalRequestFromState(debitEntry, debitJournalAlloc, JournalType.Debit, (string)request.Org._Id);

                var creditJournal = JournalRequest.
                    MapToJournalRequestFromState(creditEntry, creditJournalAlloc, JournalType.Credit, (string)request.Org._Id);

                // Both journals are set to rate 1 and same currency. This matches the payment,
                // whose base and transaction amounts share the account's currency.
                creditJournal.ExchangeRate = 1;
                creditJournal.SameCurrency = true;

                debitJournal.ExchangeRate = 1;
                debitJournal.SameCurrency = true;

                var voucherSeriesReq = new SelectRequest()
                {
                    Filter = new Dictionary<string, object>
                    {
                        ["EntityType"] = "Payment",
                        ["Payment.Id"] = (string)appIdRes.Result.First().Id,
                        ["IsActive"] = true
                    },
                    Sort = new Sortings()
                    {
                        ["_d"] = Order.Descending
                    },
                    Take = 1
                };

                // Picks the newest active voucher series whose entity type is Payment and whose
                // Payment.Id equals the app id.
                var voucherSeriesRes = await seriesManager.SelectVoucherSeries(request.Copy(voucherSeriesReq));

                if (voucherSeriesRes.Status != System.Net.HttpStatusCode.OK)
                {
                    return new ActionResponse<PaymentInfo>()
                    {
                        Status = voucherSeriesRes.Status,
                        StatusText = voucherSeriesRes.StatusText,
                        ErrorType = voucherSeriesRes.ErrorType,
                        AdditionalInfo = paymentReq
                    };
                }

                // The voucher uses the system form and reuses the payment's document number. Its
                // debit and credit journals appear both as the named sides and in Journals, and
                // its type is PaymentAdvance.
                var voucherreq = new VoucherRequest()
                {
                    MerchantId = (string)request.Org._Id,
                    userId = (string)request.User._Id,
                    FormId = (string)systemFormRes.Result.First().Id,
                    Form = systemFormRes.Result.First(),
                    DocKey = new()
                    {
                        DocDate = new()
                        {
                            DocDate = DateTime.UtcNow
                        },
                        DocNo = new()
                        {
                            DocNo = (string)paymentRes.Result.DocKey.DocNo
                        }
                    },
                    Voucher = new()
                    {
                        Description = "This is Payment Voucher",
                        Account = account,
                        Date = TimeHelper.ConvertToTimestamp(DateTime.UtcNow),
                        Reference = paymentRes.Result.Number,
                        Notes = "This is Payment Voucher",
                        VoucherType = VoucherType.PaymentAdvance,
                        Debit = debitJournal,
                        Credit = creditJournal,
                        Journals = new()
                        {
                            debitJournal,
                            creditJournal
                        },
                        DocKey = new()
                        {
                            DocNo = (string)paymentRes.Result.DocKey.DocNo
                        },
                    },
                    AdditionalHeaders = request.AdditionalHeaders
                };

                // Org ids beginning with org_2 skip this whole block, so no series is updated and
                // no voucher is created. Control then goes straight to the payment-term step.
                if (!((string)request.Org._Id).StartsWith("org_2"))
                {
                    paymentRequest.Payment.PaymentSource = paymentRequest.Payment.Source;
                    paymentRequest.Payment.Source = PaymentSourceType.Localonly;

                    // LastUsedNumber is the text after the last hyphen of the payment's document
                    // number id, parsed as long: PAY-0042 gives 42. A tail that is not a number
                    // throws FormatException and ends in the catch.
                    var paymentSeriesFinalRes = await seriesManager.UpdatePaymentSeries(request.Copy(new SelectRequest()
                    {
                        EntityId = (string)paymentSeriesRes.Result.First().Id,
                        Filter = new
                        {
                            LastUsedNumber = long.Parse(paymentRes.Result.DocKey.DocNo._Id.Split('-').Last())
                        }
                    }));

                    if (paymentSeriesFinalRes.Status != System.Net.HttpStatusCode.OK)
                    {
                        return new ActionResponse<PaymentInfo>()
                        {
                            Status = paymentSeriesFinalRes.Status,
                            StatusText = paymentSeriesFinalRes.StatusText,
                            ErrorType = paymentSeriesFinalRes.ErrorType,
                            AdditionalInfo = paymentReq
                        };
                    }

                    // The voucher series takes its number from the voucher request's document key,
                    // parsed the same way. This runs only after the payment series update
                    // succeeded.
                    var voucherSeriesFinalRes = await seriesManager.UpdateVoucherSeries(request.Copy(new SelectRequest()
                    {
                        EntityId = (string)voucherSeriesRes.Result.First().Id,
                        Filter = new
                        {
                            LastUsedNumber = long.Parse(voucherreq.Voucher.DocKey.DocNo._Id.Split('-').Last())
                        }
                    }));

                    if (voucherSeriesFinalRes.Status != System.Net.HttpStatusCode.OK)
                    {
                        return new ActionResponse<PaymentInfo>()
                        {
                            Status = voucherSeriesFinalRes.Status,
                            StatusText = voucherSeriesFinalRes.StatusText,
                            ErrorType = voucherSeriesFinalRes.ErrorType,
                            AdditionalInfo = paymentReq
                        };
                    }

                    // The voucher is created only after both series updates succeed, and any
                    // status other than Created is returned.
                    var voucherFinalRes = await paymentManager.CreateVoucher(request.Copy(voucherreq));

                    if (voucherFinalRes.Status != System.Net.HttpStatusCode.Created)
                    {
                        return new ActionResponse<PaymentInfo>()
                        {
                            Status = voucherFinalRes.Status,
                            StatusText = voucherFinalRes.StatusText,
                            ErrorType = voucherFinalRes.ErrorType,
                            AdditionalInfo = paymentReq
                        };
                    }
                }

                // Selects the terms for this account by its _d value and returns their Account and
                // Payment columns.
                SelectRequest payTermReq = new SelectRequest()
                {
                    Filter = new Dictionary<string, object>
                    {
                        [nameof(Account)] = new
                        {
                            _d = (string)account._Id
                        }
                    },
                    Columns = new()
                    {
                        new SelectColumn()
                        {
                            Name = nameof(Account)
                        },
                        new SelectColumn()
                        {
                            Name = nameof(Payment)
                        }
                    }
                };

                var paymentTermRes = await paymentTermManager.SelectPaymentTerm(request.Copy(payTermReq));

                if (paymentTermRes.Status != System.Net.HttpStatusCode.OK)
                {
                    return new ActionResponse<PaymentInfo>()
                    {
                        Status = paymentTermRes.Status,
                        StatusText = paymentTermRes.StatusText,
                        ErrorType = paymentTermRes.ErrorType,
                        AdditionalInfo = paymentReq
                    };
                }

                // Writes the first term back under its own id with the Payment value just read. An
                // empty result throws at First and ends in the catch.
                var paymentTermUpdateRes = await paymentTermManager.UpdatePaymentTerm(request.Copy(new PaymentTermRequest()
                {
                        EntityId = (string)paymentTermRes.Result.First()._Id,
                        Payment = paymentTermRes.Result.First().Payment
                }));

                if (paymentTermUpdateRes.Status != System.Net.HttpStatusCode.OK)
                {
                    return new ActionResponse<PaymentInfo>()
                    {
                        Status = paymentTermUpdateRes.Status,
                        StatusText = paymentTermUpdateRes.StatusText,
                        ErrorType = paymentTermUpdateRes.ErrorType,
                        AdditionalInfo = paymentReq
                    };
                }

                // Only the payment is returned; the voucher and term results are not part of the
                // answer.
                return new ActionResponse<PaymentInfo>(paymentRes.Result);
            }

            else
            {
                return new ActionResponse<PaymentInfo>()
                {
                    Status = System.Net.HttpStatusCode.NotFound,
                    StatusText = $"No invoice was Payable.",
                    ErrorType = ApiErrorCode.DataValidationError,
                    AdditionalInfo = paymentReq
                };
            }
        }
        catch (System.Exception e)
        {
            // Logs with the class's LOGTAG, the org id, the paymentReq id and its type name. The
            // caller gets a 500 with the localized err_payment_create text and
            // PaymentValidationFailed.
            LogHelper.LogException(e, LOGTAG, null, request.Org._Id, paymentReq._Id, paymentReq.GetType().Name);

            return new ActionResponse<PaymentInfo>
            {
                Status = System.Net.HttpStatusCode.InternalServerError,
                StatusText = request.LocalizerString["err_payment_create"],
                AdditionalInfo = paymentReq,
                ErrorType = ApiErrorCode.PaymentValidationFailed
            };
        }
    }
}
