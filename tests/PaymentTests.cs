/*
 * Tests the receipt and payment gateway flow run through TestHost. It covers dues computed from
 * payment term items, the gateway request that writes a payment with its items and encrypted
 * parameters, and the gateway answer that updates that payment and commits a receipt only on
 * success. It also covers the direct receipt save, the encryption and checksum helpers, the term
 * item report and payment portability. Most tests start from SeedPayments, so the dues of invoices
 * 101 and 102 (982 and 500 by default) carry into later amounts such as the 1482 request total.
 * Failure paths assert both the message and that no receipt row or open transaction remains.
 */
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALBETRA.Tests
{
    public class PaymentTests
    {
        private readonly TestHost _host = new TestHost();

        /// <summary>User 5 of organization 10 (branch 2); invoices 101 (1000, 5 days old, 2% off in days 0-10) and 102 (500, 20 days old); the receipt's form, series and ledgers.</summary>
        private void SeedPayments(string paymentTermItem = "1, 0, 10, 1, 2, 0, 0", string sapCin = "SAP77")
        {
            // paymentTermItem is pasted as the VALUES of a term item row, in the order
            // paymenttermid, fromdays, todays, duetypeid, latefee, latetenure, enableaging. A null
            // sapCin is written as SQL NULL. Invoice dates are relative to today, so the 5 and 20
            // day ages hold on any run.
            _host.Seed($"""
                INSERT INTO galmeliocrm_orgcontacts (orgcontactid, orgid) VALUES (5, 10);
                INSERT INTO sprlcrm_contactdetails (contactid, sapcin) VALUES (10, {(sapCin == null ? "NULL" : "'" + sapCin + "'")});
                INSERT INTO galmeliocrm_contacts (contactid, contactname) VALUES (10, 'Acme Org');
                INSERT INTO galmeliotransact_ledgers (ledgerid, ledgername, contactid) VALUES (40, 'Acme Org', 10);
                INSERT INTO galmeliotransact_paymentseries (seriesid, journaltypeid, branchid, ledgerid, paymenttypeid, paymentmodeid, isdefault) VALUES (7, 6, 2, 41, 1, 3, 1);
                INSERT INTO unibase_seriessettings (seriestype, settingindex, ledgerid) VALUES (2, 1, 42);
                INSERT INTO unibase_installedapps (installedappid, appname) VALUES (3, 'Galmelio_Extension_Transact_Receipts_App_Receipts');
                INSERT INTO Forms (Name, DBTableName) VALUES ('Galmelio_Extension_Transact_Receipt_App_Receipt_CreateForm', 'galmeliotransact_payments');
                INSERT INTO galmeliotransact_paymentterms (paymenttermid, paymenttermname, duedays, applyonamount) VALUES (1, 'Net 30', 30, 0);
                INSERT INTO galmeliotransact_paymenttermitems (paymenttermid, fromdays, todays, duetypeid, latefee, latetenure, enableaging) VALUES ({paymentTermItem});
                INSERT INTO galmeliotransact_journals (journalid, journalno, journaldate, contactid, paymenttermid, totalamount, paidamount, clearanceamount, assessableamount, paymentstatusid)
                    VALUES (101, 'INV-101', date('now', 'localtime', '-5 days'), 10, 1, 1000, 100, 0, 800, 1), (102, 'INV-102', date('now', 'localtime', '-20 days'), 10, 1, 500, 0, 0, 400, 1);
                INSERT INTO galmeliotransact_journalallocs (journalid, alloctypeid, debit, credit) VALUES (101, 1, 1000, 0), (102, 1, 500, 0);
                """);
        }

        /// <summary>
        /// Returns the whole answer object and sends branch 2 in the user's settings, which the
        /// receipt assertions expect back as branchid.
        /// </summary>
        private JObject Call(string method, string obj) =>
            _host.Run($$"""{ "user": { "userId": 5, "name": "Asha", "settings": { "branchid": 2 } }, "method": "{{method}}", "object": {{obj}} }""");

        private object Scalar(string sql) => _host.Scalar(sql);

        /// <summary>
        /// Lower-case hex SHA-256 of the UTF-8 text, the form in which stored checksums are
        /// compared.
        /// </summary>
        private static string Sha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        // Job 1: 1000 due on invoice 101 (remaining 900, assessable 800), 5 days old.
        [Theory]
        [InlineData("1, 0, 10, 1, 2, 0, 0", 982)]         // 2% of the remaining amount
        [InlineData("1, 0, 10, 2, 25, 0, 0", 975)]        // fixed fee
        [InlineData("1, 0, 10, 1, 2, 30, 1", 998.77)]     // aging: (30 - 5) days of 2% a year on 900
        [InlineData("1, 6, 9, 1, 2, 0, 0", 1000)]         // no item for 5 or 20 days
        public void DuesTakeTheDiscountOfTheTermItemThatApplies(string item, decimal credit)
        {
            // Invoice 102 is 20 days old, outside every term item window used here, so its credit
            // stays the full 500 in all four cases.
            SeedPayments(item);
            var dues = Call("CALBETRAPaymentManager.GetDuesComponentDataAsync", """{ "InvoiceIds": [101, 102] }""")["response"]["Result"];
            // In each case the credit is the invoice total 1000 less the discount, not the
            // remaining 900. For aging: 900 × 2% × 25 / 365 ≈ 1.23, and 1000 − 1.23 = 998.77.
            Assert.Equal(new[] { credit, 500m }, dues.Select(d => (decimal)d["Credit"]));
        }

        [Fact]
        public void DuesOnAssessableAmountAndUnknownInvoice()
        {
            SeedPayments();
            // With applyonamount 1 the 2% is taken on the assessable 800 instead, so 16 is taken
            // off and 1000 − 16 = 984.
            _host.Seed("UPDATE galmeliotransact_paymentterms SET applyonamount = 1");
            Assert.Equal(984m, (decimal)Call("CALBETRAPaymentManager.GetDuesComponentDataAsync", """{ "InvoiceIds": [101] }""")["response"]["Result"][0]["Credit"]);
            // One unknown id fails the whole call, even though invoice 101 exists.
            Assert.Equal("Invoice not found.", (string)Call("CALBETRAPaymentManager.GetDuesComponentDataAsync", """{ "InvoiceIds": [101, 999] }""")["response"]["Message"]);
        }

        // Job 2 (and job 5's decrypt of its answer).
        [Theory]
        [InlineData("SAP77", "SAP77")]
        [InlineData(null, "000001")]
        public void GatewayRequestWritesPaymentAndItems(string sapCin, string customerCode)
        {
            SeedPayments(sapCin: sapCin);
            // InvoiceNo is a comma-separated list with a trailing comma, which adds no third
            // invoice, as the two item rows show.
            var answer = Call("CALBETRAPaymentManager.GetCreatePaymentRequest", """{ "InvoiceNo": "101,102,", "RID": "9001", "CRN": "CRN55" }""")["response"];

            Assert.Equal(200, (int)answer["Status"]);
            // The amount is the sum of the dues credits, 982 + 500 = 1482. The reference is the
            // RID with the prefix shown, the customer name is the calling user's, and the app id
            // is the receipts app row's.
            Assert.Equal(1482.0, Scalar("SELECT paymentamount FROM galmeliotransact_sprlpayments WHERE referenceid = 'BIZ9001' AND statusid = 1 AND customerreferencenumber = 'CRN55' AND customername = 'Asha' AND installedappid = 3"));
            // Without a sapcin for contact 10, the customer code is the fixed value shown.
            Assert.Equal(customerCode, Scalar("SELECT customercode FROM galmeliotransact_sprlpayments"));
            Assert.Equal(2L, Scalar("SELECT count(*) FROM galmeliotransact_sprlpaymentitems WHERE sprlpaymentid = 1 AND invoiceid IN (101, 102)"));
            foreach (var part in new[] { "payment", "enquary" })
            {
                // For the payment and enquary parts alike, the stored csk is the SHA-256 of the
                // stored checksum text followed by the checksum key.
                Assert.Equal(Sha256((string)Scalar($"SELECT {part}checksum FROM galmeliotransact_sprlpayments") + "YOUR_CHECKSUM_KEY"), Scalar($"SELECT {part}csk FROM galmeliotransact_sprlpayments"));
                var cipher = (string)answer["Result"][part == "payment" ? "PaymentRequest" : "PaymentEnquiry"];
                // The cipher handed back to the caller is the same text saved on the payment row.
                Assert.Equal(cipher, Scalar($"SELECT {part}iparameter FROM galmeliotransact_sprlpayments"));
                // The cipher is URL-escaped before being sent as i. Decrypting it with the same
                // key must give the stored plain text, which ties the two stored columns together.
                var plain = Call("galmelio_transact_payments_UpdateDecrypt", $$"""{ "Key": "YOUR_AES_KEY_16B", "i": "{{Uri.EscapeDataString(cipher)}}" }""")["response"]["Result"];
                Assert.Equal(Scalar($"SELECT {part}plaintext FROM galmeliotransact_sprlpayments"), (string)plain);
            }
        }

        [Fact]
        public void GatewayRequestForAPaidInvoiceIsRefusedAndWritesNothing()
        {
            SeedPayments();
            // Invoice 101 already has a payment with status 1 and invoice 102 one with status 3.
            // Only the former blocks.
            _host.Seed("""
                INSERT INTO galmeliotransact_sprlpayments (sprlpaymentid, paymentstatusid) VALUES (1, 1), (2, 3);
                INSERT INTO galmeliotransact_sprlpaymentitems (sprlpaymentid, invoiceid) VALUES (1, 101), (2, 102);
                """);
            var answer = Call("CALBETRAPaymentManager.GetCreatePaymentRequest", """{ "InvoiceNo": "101,102,", "RID": "9001", "CRN": "CRN55" }""")["response"];
            // The message names invoices by journal number and lists only INV-101.
            Assert.Equal("You have allready done payment for this invoice no's: INV-101", (string)answer["Message"]);
            // Still only the two seeded rows: a refused request inserts no payment.
            Assert.Equal(2L, Scalar("SELECT count(*) FROM galmeliotransact_sprlpayments"));
        }

        // Job 3.
        private JObject GatewayAnswer(string rmk, string cks = null)
        {
            // The pending payment BIZ9001 has amount 1480 and versionguid g-1, which a committed
            // receipt reuses as its refid.
            _host.Seed("""
                INSERT INTO galmeliotransact_sprlpayments (sprlpaymentid, referenceid, paymentamount, installedappid, versionguid) VALUES (1, 'BIZ9001', 1480, 3, 'g-1');
                INSERT INTO galmeliotransact_sprlpaymentitems (sprlpaymentid, invoiceid) VALUES (1, 101), (1, 102);
                """);
            // By default CKS is the SHA-256 of a fixed prefix, then RID, TRN, STC and RMK, then
            // the checksum key, so it matches this answer. Passing cks replaces it.
            return Call("galmelio_transact_payments_updatepaymentstatus", $$"""
                { "RID": "BIZ9001", "RMK": "{{rmk}}", "PMD": "NB", "CNY": "INR", "TRN": "TX123", "TYP": "TEST", "BRN": 778899, "CID": 5687, "STC": 0, "VER": "1.0", "TET": "2026-03-01 10:20:30",
                  "CKS": "{{cks ?? Sha256("YOUR_MERCHANT_IDBIZ9001TX1230" + rmk + "YOUR_CHECKSUM_KEY")}}" }
                """);
        }

        /// <summary>
        /// RMK success, pending and failure map to payment statuses 1, 2 and 3. Only success posts
        /// a receipt and moves invoice 101 to status 3.
        /// </summary>
        [Theory]
        [InlineData("success", 1, 1480.0, 3)]
        [InlineData("pending", 2, 0.0, 1)]
        [InlineData("failure", 3, 0.0, 1)]
        public void GatewayAnswerUpdatesPaymentAndCommitsReceiptOfASuccess(string rmk, long status, double receipt, long invoiceStatus)
        {
            SeedPayments();
            Assert.Equal(200, (int)GatewayAnswer(rmk)["response"]["Status"]);
            // PMD, TRN, BRN and TYP land in paymentmode, transactionid, referencenumber (as text)
            // and gatewaytype.
            Assert.Equal(status, Scalar("SELECT paymentstatusid FROM galmeliotransact_sprlpayments WHERE paymentmode = 'NB' AND transactionid = 'TX123' AND referencenumber = '778899' AND gatewaytype = 'TEST'"));
            // total() gives 0.0 when no receipt row exists. On success, the first entry carries
            // the stored 1480, not the dues total, with branch 2, default series 7 and its mode 3.
            Assert.Equal(receipt, Scalar("SELECT total(json_extract(paymententries, '$[0].PaymentAmount')) FROM galmeliotransact_payments WHERE refid = 'g-1' AND branchid = 2 AND paymentmodeid = 3 AND seriesid = 7"));
            Assert.Equal(invoiceStatus, Scalar("SELECT paymentstatusid FROM galmeliotransact_journals WHERE journalid = 101"));
            // No transaction is left open after the call, whichever way it ended.
            Assert.Null(Example.Host.Db.Transaction);
        }

        /// <summary>
        /// Each fault breaks the receipt step after the answer is accepted. One removes the receipt
        /// forms, and the other aborts any update of an invoice's paymentstatusid.
        /// </summary>
        [Theory]
        [InlineData("DELETE FROM Forms WHERE Name LIKE 'Galmelio_Extension%'", "Receipt Form not found.")]
        [InlineData("CREATE TRIGGER nostage BEFORE UPDATE OF paymentstatusid ON galmeliotransact_journals BEGIN SELECT RAISE(ABORT, 'stage locked'); END", "stage locked")]
        public void GatewayAnswerRollsBackReceiptWhenItFails(string fault, string message)
        {
            SeedPayments();
            _host.Seed(fault);
            Assert.Contains(message, (string)GatewayAnswer("success")["response"]["Message"]);
            // The gateway status 1 is kept while the receipt and the invoice status change are
            // undone, so the status write is outside the rolled-back work.
            Assert.Equal(1L, Scalar("SELECT paymentstatusid FROM galmeliotransact_sprlpayments"));
            Assert.Equal(0L, Scalar("SELECT count(*) FROM galmeliotransact_payments"));
            Assert.Equal(1L, Scalar("SELECT paymentstatusid FROM galmeliotransact_journals WHERE journalid = 101"));
            Assert.Null(Example.Host.Db.Transaction);
        }

        [Fact]
        public void GatewayAnswerWithAWrongChecksumChangesNothing()
        {
            SeedPayments();
            // The checksum is built for RMK failure while the answer says success, so the mismatch
            // is refused.
            Assert.Equal("Invalid checksum", (string)GatewayAnswer("success", Sha256("YOUR_MERCHANT_IDBIZ9001TX1230failureYOUR_CHECKSUM_KEY"))["response"]["Message"]);
            // count of a column skips nulls, so 0 means the status was never set.
            Assert.Equal(0L, Scalar("SELECT count(paymentstatusid) FROM galmeliotransact_sprlpayments"));
            Assert.Equal(0L, Scalar("SELECT count(*) FROM galmeliotransact_payments"));
        }

        // Job 4.
        private const string PaymentReq = """
            "PaymentTypeId": 1, "PaymentModeId": 3, "RefNo": "R1", "RefDate": "2026-03-01", "BankRefNo": "<b>BR</b>", "BankRefDate": "2026-03-02",
            "BankId": 4, "BankBranch": "Main & Co", "BranchId": 2, "PaymentAmount": 980, "RefId": "g-1"
            """;

        [Fact]
        public void SavePaymentSavesTheReceiptForm()
        {
            SeedPayments();
            // The PaymentReq fragment is spliced into the request object and completed with
            // InvoiceIds.
            var answer = Call("CALBETRAPaymentManager.SaveCALBETRAPaymentAsync", $$"""{ "paymentReq": { {{PaymentReq}}, "InvoiceIds": [101] } }""")["response"];
            Assert.Equal("Receipt Saved Successfully", (string)answer["Message"]);
            Assert.Equal(1L, (long)answer["Result"]["PaymentId"]);
            // Markup in BankRefNo and BankBranch is stored HTML-encoded. The series is the default
            // 7, and the first entry's ledger 42 comes from the series settings. The dues are
            // recomputed for invoice 101 (982, not the 980 paid), and the contact is 10.
            Assert.Equal("&lt;b&gt;BR&lt;/b&gt;|Main &amp; Co|7|42|982|10", Scalar(
                "SELECT bankrefno || '|' || bankbranch || '|' || seriesid || '|' || json_extract(paymententries, '$[0].LedgerId') || '|' || json_extract(dues, '$.Result[0].Credit') || '|' || contactid FROM galmeliotransact_payments WHERE paymentid = 1"));
        }

        /// <summary>
        /// The third case appends a second PaymentTypeId of 2 after the fragment's 1, and the later
        /// value is the one acted on.
        /// </summary>
        [Theory]
        [InlineData("", "[]", "Invoice not found.")]
        [InlineData("DELETE FROM Forms WHERE Name LIKE 'Galmelio_Extension%'", "[101]", "Receipt Form not found.")]
        [InlineData("", "[101], \"PaymentTypeId\": 2", "Payment Form not found.")]
        [InlineData("DELETE FROM galmeliotransact_paymentseries", "[101]", "Default Series For Receipt is not found.")]
        [InlineData("DELETE FROM unibase_seriessettings", "[101]", "Ledger is not configured for Paymentmode")]
        public void SavePaymentErrors(string fault, string invoiceIds, string message)
        {
            SeedPayments();
            if (fault != "")
                _host.Seed(fault);
            var answer = Call("CALBETRAPaymentManager.SaveCALBETRAPaymentAsync", $$"""{ "paymentReq": { {{PaymentReq}}, "InvoiceIds": {{invoiceIds}} } }""")["response"];
            Assert.Equal(message, (string)answer["Message"]);
            // Every error leaves the receipts table empty.
            Assert.Equal(0L, Scalar("SELECT count(*) FROM galmeliotransact_payments"));
        }

        // Job 5.
        [Fact]
        public void EncryptionHelpersRoundTripAndChecksum()
        {
            var cipher = (string)Call("galmelio_transact_payments_aesencrypt", """{ "plainText": "CID=1&RID=BIZ1", "Key": "0123456789abcdef" }""")["response"];
            // Both encrypt entry points, with differently named parameters, give the same cipher
            // for the same key and text.
            Assert.Equal(cipher, (string)Call("galmelio_transact_payments_Updateaesencrypt", """{ "Key": "0123456789abcdef", "PlainText": "CID=1&RID=BIZ1" }""")["response"]);
            var plain = Call("galmelio_transact_payments_UpdateDecrypt", $$"""{ "Key": "0123456789abcdef", "i": "{{Uri.EscapeDataString(cipher)}}" }""")["response"]["Result"];
            Assert.Equal("CID=1&RID=BIZ1", (string)plain);
            // The checksum helper answers the lower-case hex SHA-256 of its input.
            Assert.Equal(Sha256("abc"), (string)Call("galmelio_transact_payments_checksum", """{ "checksum": "abc" }""")["response"]);
        }

        // Job 6.
        [Theory]
        [InlineData(true, "[{\"invoiceid\":101,\"latefee\":2}]")]
        [InlineData(false, null)]
        public void PaymentTermItemsReportByInvoice(bool withReport, string rows)
        {
            SeedPayments();
            if (withReport)
                _host.Seed("""
                    INSERT INTO unibase_reports (reportname, reportsql) VALUES ('Galmelio_Platform_Analytics_Reports_Subinvoicepaymenttermitems',
                        'SELECT j.journalid AS invoiceid, i.latefee FROM galmeliotransact_journals j INNER JOIN galmeliotransact_paymenttermitems i ON i.paymenttermid = j.paymenttermid')
                    """);
            // The report is looked up by name, and its SQL joins invoices to their term items.
            var result = (JArray)Call("galmelio_transact_payments_getpaymenttermitemsbyinvoiceid", """{ "invoiceid": 101 }""")["response"]["Result"];
            // With the report row, the first result is the row set as JSON text. Without it, there
            // is no first element or it is null.
            Assert.Equal(rows, (string)result.FirstOrDefault());
        }

        // Job 7.
        private JObject Portability(string data) =>
            _host.Run($$"""{ "user": { "userId": 5 }, "formAction": "PaymentPortability", "query": { "Branch": 2, "Contactid": 10 }, "data": {{data}} }""");

        /// <summary>
        /// Payments is a JSON array encoded as a string inside the data. lanNo is raw JSON, either
        /// a quoted string or null. The single payment has no PaymentAmount of its own.
        /// </summary>
        private static string PortabilityData(string mode, string lanNo) => $$"""
            { "totalAmount": 1000, "LanNo": {{lanNo}}, "CustomerId": "CUST-1", "Payments": "[{\"PortabilityPaymentModeName\":\"{{mode}}\",\"RefNo\":\"R9\",\"PaymentId\":0,
              \"PortabilityRefDate\":\"2026-03-01\",\"PortabilityChequeDate\":\"2026-03-02\",\"ChequeNo\":\"CH1\",\"BankId\":4,\"BankBranch\":\"Main\",\"BankName\":\"SBI\"}]" }
            """;

        [Fact]
        public void PaymentPortabilityPostsPaymentsAndLoanCreditEntry()
        {
            SeedPayments();
            // A live debit for LAN9 on ledger 40, the ledger of contact 10.
            _host.Seed("INSERT INTO galmeliotransact_journalentries (journalid, ledgerid, transactiontype, amount, lanno, entryalloctype, isdeleted) VALUES (300, 40, 'Debit', 750, 'LAN9', 'Transaction', 0)");
            var result = Portability(PortabilityData("Cheque", "\"LAN9\""));
            // ActionResponseType 0 accepts the action, and the built entries come back in data.
            Assert.Equal(0, (int)result["response"]["ActionResponseType"]);
            var entries = result["data"]["JournalEntries"];
            // The payment takes its mode from the mode name and, having no amount of its own, the
            // whole totalAmount. Its cheque date comes from PortabilityChequeDate and its branch
            // from the query.
            Assert.Equal("2|1000|2026-03-02|2", $"{entries[0]["PaymentModeId"]}|{entries[0]["PaymentAmount"]}|{entries[0]["ChequeDate"]:yyyy-MM-dd}|{entries[0]["BranchId"]}");
            // A closing entry on ledger 40 carries the loan number, the customer id as borrower
            // code, and the totalAmount.
            Assert.Equal("40|2|LAN9|CUST-1|1000", $"{entries[1]["LedgerId"]}|{entries[1]["TransactionType"]}|{entries[1]["LanNo"]}|{entries[1]["BorrowerCode"]}|{entries[1]["PaymentAmount"]}");
        }

        [Fact]
        public void PaymentPortabilityKeepsEachEntrysAmountAndDatesAnUndatedChequeToday()
        {
            SeedPayments();
            var entries = Portability("""
                { "totalAmount": 1000, "LanNo": null, "CustomerId": "CUST-1", "Payments": "[{\"PortabilityPaymentModeName\":\"Cheque\",\"PaymentAmount\":600,\"PortabilityRefDate\":\"2026-03-01\",\"ChequeNo\":\"CH1\",\"BankId\":4,\"BankBranch\":\"Main\"},
                  {\"PortabilityPaymentModeName\":\"Cash\",\"PaymentAmount\":400,\"PortabilityRefDate\":\"2026-03-01\"}]" }
                """)["data"]["JournalEntries"];
            // Each payment keeps its own amount (600 and 400), and the closing entry still carries
            // the totalAmount of 1000.
            Assert.Equal(new[] { 600m, 400m, 1000m }, entries.Select(e => (decimal)e["PaymentAmount"]));
            // The cheque had no PortabilityChequeDate, so it is dated today.
            Assert.Equal(DateTime.Today, ((DateTime)entries[0]["ChequeDate"]).Date);
        }

        [Theory]
        [InlineData("\"abc\"", "Invalid Request")]
        [InlineData("BITCOIN", "Requested value 'Bitcoin' was not found.")]
        public void PaymentPortabilityWarnings(string data, string message)
        {
            SeedPayments();
            // A bare JSON string instead of an object is an invalid request. An unknown mode name
            // fails the enum parse, and that message is passed through.
            var result = Portability(data == "BITCOIN" ? PortabilityData("Bitcoin", "null") : data);
            // ActionResponseType 1 marks a warning, with the message as the first entry.
            Assert.Equal(1, (int)result["response"]["ActionResponseType"]);
            Assert.Equal(message, (string)result["response"]["Messages"][0]);
        }
    }
}
