/*
 * Drives three request handlers end to end through TestHost against seeded SQLite rows: moving a
 * serial number to a branch, recording a loyalty-audit gift status, and rejecting claim quantity.
 * Each test sends a JSON request through a helper, reads Status and Message from the "response"
 * object, then queries the tables directly. Refusals are expected as 417 with an exact message and
 * nothing changed, and successes as 200. Two tests inject database failures to check that the
 * error text is returned and that a rejection leaves no partial update.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALBETRA.Tests
{
    public class StockTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own host on a
        /// fresh database file and the seed below runs again.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        public StockTests()
        {
            // All three stocks start in warehouse 100: stock 1 (status 5) can be moved, stock 2
            // (status 3) is the not-allocated case, and stock 3 (status 9) serves the
            // unknown-branch case. Audit 70 ties contact 50 to stock 1, which leaves contact 60 as
            // the wrong owner. Item 31 is 10 units at 100 with 10 percent tax, so 10 × 100 × 1.10
            // = 1100.
            _host.Seed("""
                INSERT INTO galmeliotransact_stocks (stockid, serialno, stockstatusid, currentwarehouseid) VALUES (1, 'SN1', 5, 100), (2, 'SN2', 3, 100), (3, 'SN3', 9, 100);
                INSERT INTO galmeliocrm_branches (branchid, branchcode) VALUES (200, 'BR2');
                INSERT INTO sprlcrm_contactdetails (contactid, sapcin) VALUES (50, 'C050'), (60, 'C060');
                INSERT INTO galmeliopaybacks_loyaltyaudits (loyaltyauditid, contactid, stockid) VALUES (70, 50, 1);
                INSERT INTO galmeliotransact_items (itemid, taxrate) VALUES (8, 10);
                INSERT INTO galmeliotransact_orders (orderid, ordertypeid, totalamount) VALUES (30, 1, 1100);
                INSERT INTO galmeliotransact_orderitems (orderitemid, orderid, itemid, quantity, packs, pieces, packcount, packsize, unitprice, discountvalue, discountpercent, rowtotal, statusid)
                    VALUES (31, 30, 8, 10, 5, 0, 1, 2, 100, 0, 0, 1100, 1);
                """);
        }

        /// <summary>
        /// Forms are chosen by formAction; userId 5 is what the lastupdatedby checks expect, and pk
        /// 9 is expected back as PkValue.
        /// </summary>
        private JToken Run(string action, string values) =>
            _host.Run($$"""{ "user": { "userId": 5, "name": "Asha" }, "formAction": "{{action}}", "object": {{values}}, "pk": 9 }""")["response"];

        private JToken SnoBranch(string serialNo, string branch) =>
            Run("Update SnoBranch", $$"""{ "serialno_serialno": "{{serialNo}}", "currentwarehouseid_branchshortcode": "{{branch}}" }""");

        private JToken GiftStatus(string serialNo, string sapCin) =>
            Run("Loyality Audits Portability", $$"""{ "serialno": "{{serialNo}}", "sapcin": "{{sapCin}}", "gifttedstatus": true, "gifteddate": "2024-05-06" }""");

        /// <summary>
        /// Unlike the form helpers, this calls a named method; the "qunatity" key is sent as
        /// written, and the log's createdby is expected to be userId 5.
        /// </summary>
        private JToken Reject(decimal rejected) =>
            _host.Run($$"""{ "user": { "userId": 5 }, "method": "galmelio_calbetra_salesclaim_rejectclaimquantitybyorderitemid", "object": { "orderitemid": 31, "qunatity": 10, "rejectedqty": {{rejected}} } }""")["response"];

        /// <summary>
        /// Converts whatever numeric type SQLite returns, so the decimal comparisons hold whether a
        /// value is stored as integer or real.
        /// </summary>
        private decimal Number(string sql) => Convert.ToDecimal(_host.Scalar(sql));

        [Fact]
        public void SnoBranchMovesAllocatedStockToBranch()
        {
            var response = SnoBranch("SN1", "BR2");

            Assert.Equal("Branch Updated Successfully", (string)response["Message"]);
            // Integer columns come back as long, hence the L suffix; 200 is the branchid of BR2.
            Assert.Equal(200L, _host.Scalar("SELECT currentwarehouseid FROM galmeliotransact_stocks WHERE stockid = 1"));
            Assert.Equal(5L, _host.Scalar("SELECT lastupdatedby FROM galmeliotransact_stocks WHERE stockid = 1"));
        }

        [Theory]
        [InlineData("", "BR2", "Serial Number required")]
        [InlineData("SN1", "", "Branch required")]
        [InlineData("SNX", "BR2", "SNX - Serial Number not found")]
        [InlineData("SN2", "BR2", "SN2 - Serial Number is not  Allocated/Transfer")]
        [InlineData("SN3", "ZZ", "ZZ - Branch not found")]
        public void SnoBranchRefusesAndMovesNothing(string serialNo, string branch, string message)
        {
            var response = SnoBranch(serialNo, branch);

            Assert.Equal(417, (int)response["Status"]);
            Assert.Equal(message, (string)response["Message"]);
            // Every refusal must leave all three stocks in warehouse 100.
            Assert.Equal(0L, _host.Scalar("SELECT COUNT(*) FROM galmeliotransact_stocks WHERE currentwarehouseid <> 100"));
        }

        [Theory]
        [InlineData("galmeliotransact_stocks", true)]
        [InlineData("galmeliopaybacks_loyaltyaudits", false)]
        public void StockFormsAnswerTheErrorWhenTheRowCannotBeUpdated(string table, bool snoBranch)
        {
            // This RAISE(ABORT) trigger makes any UPDATE on the chosen table fail, and the handler
            // is expected to return that SQLite error text in a 417 message instead of throwing.
            _host.Seed($"CREATE TRIGGER locked BEFORE UPDATE ON {table} BEGIN SELECT RAISE(ABORT, 'row locked'); END");

            var response = snoBranch ? SnoBranch("SN1", "BR2") : GiftStatus("SN1", "C050");

            Assert.Equal(417, (int)response["Status"]);
            Assert.Contains("row locked", (string)response["Message"]);
        }

        [Fact]
        public void LoyaltyAuditGiftStatusIsRecorded()
        {
            var response = GiftStatus("SN1", "C050");

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal("SN1", (string)response["Result"]["Obj"]["serialno"]);
            Assert.Equal(9, (int)response["Result"]["PkValue"]);
            Assert.Equal(1L, _host.Scalar("SELECT gifttedstatus FROM galmeliopaybacks_loyaltyaudits WHERE loyaltyauditid = 70"));
            // StartsWith lets the stored value carry a time part after the date.
            Assert.StartsWith("2024-05-06", (string)_host.Scalar("SELECT gifteddate FROM galmeliopaybacks_loyaltyaudits WHERE loyaltyauditid = 70"));
            Assert.Equal(5L, _host.Scalar("SELECT lastupdatedby FROM galmeliopaybacks_loyaltyaudits WHERE loyaltyauditid = 70"));
        }

        /// <summary>
        /// The first case sends an empty gifteddate and the second omits the key; both must store
        /// NULL with gifttedstatus 0.
        /// </summary>
        [Theory]
        [InlineData(""", "gifteddate": "" """)]
        [InlineData("")]
        public void LoyaltyAuditNotGiftedIsRecordedWithoutGiftDate(string date)
        {
            var response = Run("Loyality Audits Portability", $$"""{ "serialno": "SN1", "sapcin": "C050", "gifttedstatus": false{{date}} }""");

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal(0L, _host.Scalar("SELECT gifttedstatus FROM galmeliopaybacks_loyaltyaudits WHERE loyaltyauditid = 70 AND gifteddate IS NULL"));
        }

        [Theory]
        [InlineData("SNX", "C050", "SNX Serial Number not found")]
        [InlineData("SN1", "CXXX", "SAPCIN - CXXX Not Found")]
        [InlineData("SN1", "C060", "SN1 Serial Number is  not belongs to this C060 Contact")]
        public void LoyaltyAuditRefusesAndRecordsNothing(string serialNo, string sapCin, string message)
        {
            var response = GiftStatus(serialNo, sapCin);

            Assert.Equal(417, (int)response["Status"]);
            Assert.Equal(message, (string)response["Message"]);
            // The seed leaves gifttedstatus unset, so any non-null value means something was
            // written.
            Assert.Equal(0L, _host.Scalar("SELECT COUNT(*) FROM galmeliopaybacks_loyaltyaudits WHERE gifttedstatus IS NOT NULL"));
        }

        /// <summary>
        /// Rejecting 4 of 10 leaves 6 units, 6 / packsize 2 = 3 packs, and 6 × 100 × 1.10 = 660 for
        /// both the row and the single-item order. Rejecting all 10 brings the totals to 0 and
        /// expects statusid 2.
        /// </summary>
        [Theory]
        [InlineData(4, 6, 3, 1, 660)]
        [InlineData(10, 0, 0, 2, 0)]
        public void RejectClaimQuantityUpdatesItemOrderAndLog(decimal rejected, decimal quantity, decimal packs, long status, decimal total)
        {
            var response = Reject(rejected);

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal("Rejected Quantity Updated Successfully", (string)response["Message"]);
            Assert.Equal(quantity, Number("SELECT quantity FROM galmeliotransact_orderitems WHERE orderitemid = 31"));
            Assert.Equal(packs, Number("SELECT packs FROM galmeliotransact_orderitems WHERE orderitemid = 31"));
            Assert.Equal(0m, Number("SELECT pieces FROM galmeliotransact_orderitems WHERE orderitemid = 31"));
            Assert.Equal(status, _host.Scalar("SELECT statusid FROM galmeliotransact_orderitems WHERE orderitemid = 31"));
            Assert.Equal(total, Number("SELECT rowtotal FROM galmeliotransact_orderitems WHERE orderitemid = 31"));
            Assert.Equal(total, Number("SELECT totalamount FROM galmeliotransact_orders WHERE orderid = 30"));
            // Exactly one log row must record the original 10 alongside the rejected amount.
            Assert.Equal(1L, _host.Scalar($"SELECT COUNT(*) FROM calbetra_claimitemrejectionlog WHERE orderitemid = 31 AND actualquantity = 10 AND rejectedquantity = {rejected} AND createdby = 5"));
        }

        [Fact]
        public void RejectingMoreThanOrderedChangesNothing()
        {
            var response = Reject(11);

            Assert.Equal(417, (int)response["Status"]);
            Assert.Equal("Rejected Quantity must be less than Order Quanity", (string)response["Message"]);
            Assert.Equal(10m, Number("SELECT quantity FROM galmeliotransact_orderitems WHERE orderitemid = 31"));
            Assert.Equal(0L, _host.Scalar("SELECT COUNT(*) FROM calbetra_claimitemrejectionlog"));
        }

        [Fact]
        public void RejectClaimRollsBackWhenTheLogCannotBeWritten()
        {
            // Without the log table the rejection cannot be logged, and the item and order must
            // keep their seeded 10 and 1100, so no partial update may survive.
            _host.Seed("DROP TABLE calbetra_claimitemrejectionlog");

            var response = Reject(4);

            Assert.Equal(417, (int)response["Status"]);
            Assert.Contains("calbetra_claimitemrejectionlog", (string)response["Message"]);
            Assert.Equal(10m, Number("SELECT quantity FROM galmeliotransact_orderitems WHERE orderitemid = 31"));
            Assert.Equal(1100m, Number("SELECT rowtotal FROM galmeliotransact_orderitems WHERE orderitemid = 31"));
            Assert.Equal(1100m, Number("SELECT totalamount FROM galmeliotransact_orders WHERE orderid = 30"));
        }
    }
}
