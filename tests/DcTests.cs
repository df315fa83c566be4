/*
 * Drives the dc, auto invoice and plan item form actions through TestHost.Run as user 5 with
 * primary key 90, then reads back the integration request, api log, task, auto invoice and plan
 * item tables. Run builds the whole call. AutoInvoice and PlanItems fill in fixed document
 * parameters on top of it, and PlanItems first seeds a tag tree with items.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALBETRA.Tests
{
    public class DcTests
    {
        private readonly TestHost _host = new TestHost();

        /// <summary>
        /// doc is placed inside the docParameters array, so an empty string sends an empty array.
        /// isCreateForm is written as a JSON literal.
        /// </summary>
        private JToken Run(string action, string values, string doc = "", bool isCreateForm = true) =>
            _host.Run($$"""
                { "user": { "userId": 5, "name": "Asha" }, "formAction": "{{action}}", "object": {{values}}, "pk": 90, "isCreateForm": {{(isCreateForm ? "true" : "false")}}, "docParameters": [ {{doc}} ] }
                """)["response"];

        /// <summary>
        /// description is spliced in as raw JSON, so callers pass it already quoted, such as
        /// "INV-9".
        /// </summary>
        private JToken AutoInvoice(int dcTypeId, string description) =>
            Run("SAPAutoInvoice", "{}", $$"""
                { "docType": "galmeliotransact_dcs", "primaryKeyColumn": "dcid", "pkDatatype": "System.Int64", "parameters":
                  { "dcid": 90, "dctypeid": {{dcTypeId}}, "lobid": 1, "shipfromaddressid": 6, "installedappid": 12, "description": {{description}}, "__IsNewEntity": true } }
                """);

        private JToken PlanItems(string included, string parents, bool isParentTag)
        {
            // Tag 10 is the root with children 11 and 12, and 13 sits under 12. TagParents lists
            // every ancestor, so 13 appears under both 12 and 10. Item 504 belongs to category 9
            // rather than the items category 3. Plan 40 already holds item 506.
            _host.Seed("""
                INSERT INTO unibasecmn_tagcategories (tagcategoryid, name) VALUES (3, 'Galmelio_Extensions_Transact_Transact_TagCategory_Items');
                INSERT INTO unibasecmn_tags (tagid, parentid) VALUES (10, NULL), (11, 10), (12, 10), (13, 12);
                INSERT INTO UnibaseCmn_TagParents (tagid, parentid) VALUES (11, 10), (12, 10), (13, 10), (13, 12);
                INSERT INTO unibasecmn_tagitems (tagid, tagcategoryid, refid) VALUES (11, 3, 501), (13, 3, 502), (12, 3, 503), (11, 9, 504), (20, 3, 505), (21, 3, 506);
                INSERT INTO galmeliotransact_planitems (planid, itemid, statusid) VALUES (40, 506, 1);
                """);
            // JsonConvert turns a null tag list into JSON null and an empty one into "", so both
            // cases reach the handler.
            return Run("Calbetra_PlanItems",
                $$"""{ "offerid": 4, "itemincludedtags": {{JsonConvert.SerializeObject(included)}}, "itemexcludedtags": "", "parentincludedtags": {{JsonConvert.SerializeObject(parents)}}, "isparenttag": {{(isParentTag ? "true" : "false")}} }""",
                """{ "docType": "galmeliotransact_plans", "parameters": { "planid": 40 } }""");
        }

        /// <summary>
        /// Lists plan 40's items as itemid:statusid sorted by item id.
        /// </summary>
        private string PlanItemIds() =>
            (string)_host.Scalar("SELECT group_concat(itemid || ':' || statusid, ',') FROM (SELECT itemid, statusid FROM galmeliotransact_planitems WHERE planid = 40 ORDER BY itemid)");

        [Fact]
        public void DcItemFtpSendsTheNewDcToTheFtpService()
        {
            _host.Seed("INSERT INTO unibase_integrationservices (servicecode) VALUES ('calbetra_ftp_order')");

            var response = Run("DcItem FTP", "{}");

            Assert.Equal(200, (int)response["Status"]);
            // The single integration request carries the service code and the dc's key 90 as its
            // payload.
            Assert.Equal("calbetra_ftp_order {\"dcid\":90}", _host.Scalar("SELECT servicecode || ' ' || payload FROM unibase_integrationrequests"));
        }

        [Theory]
        [InlineData(true, 417, "Service calbetra_ftp_order is not configured")]
        [InlineData(false, 200, "success")]
        public void DcItemFtpWithoutServiceAnswersItsErrorAndEditFormsCallNothing(bool isCreateForm, int status, string message)
        {
            // Without the service, a create form answers 417 with the error, while an edit form
            // answers success. Neither one writes a request.
            var response = Run("DcItem FTP", "{}", "", isCreateForm);

            Assert.Equal(status, (int)response["Status"]);
            Assert.Equal(message, (string)response["Message"]);
            Assert.Equal(0L, _host.Scalar("SELECT COUNT(*) FROM unibase_integrationrequests"));
        }

        [Fact]
        public void SapAutoInvoiceLogsAndRunsTheInvoiceOfASalesDc()
        {
            var response = AutoInvoice(2, "\"INV-9\"");

            Assert.Equal(200, (int)response["Status"]);
            // The api log's id links the scheduled log to the auto invoice row. The task is
            // created for installed app 12 from the dc parameters.
            var logId = _host.Scalar("SELECT apilogid FROM unibase_apilogs WHERE apiname = 'Auto Invoice' AND refcolumnvalue1 = 'Scheduled'");
            Assert.Equal("Auto Invoice |12", _host.Scalar("SELECT taskname || '|' || installedappid FROM unibase_tasks"));
            Assert.Equal($"INV-9|90|{logId}", _host.Scalar("SELECT description || '|' || dcid || '|' || apilogid FROM galmeliotransact_autoinvoices"));
        }

        [Theory]
        [InlineData(1, "\"INV-9\"")]
        [InlineData(2, "\"\"")]
        [InlineData(2, "\"0\"")]
        public void SapAutoInvoiceSchedulesNothingForOtherDcsOrWithoutDescription(int dcTypeId, string description)
        {
            var response = AutoInvoice(dcTypeId, description);

            Assert.Equal(200, (int)response["Status"]);
            // Dc type 1, or an empty or "0" description, schedules nothing. Summing the three
            // counts to 0L, the integer type Scalar gives back, checks all three tables at once.
            Assert.Equal(0L, _host.Scalar("SELECT (SELECT COUNT(*) FROM unibase_apilogs) + (SELECT COUNT(*) FROM unibase_tasks) + (SELECT COUNT(*) FROM galmeliotransact_autoinvoices)"));
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        public void PlanItemsAddsItemsOfIncludedTagsOnce(string parents)
        {
            // Tags 11, 12 and 21 give items 501, 503 and 506. Item 504 is skipped for its
            // category, and item 502 belongs to tag 13, which is not listed. Item 506 was already
            // in the plan and still appears once.
            var response = PlanItems("|11|12|21|", parents, false);

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal("501:1,503:1,506:1", PlanItemIds());
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        public void PlanItemsOfParentTagsAddsItemsOfTheirLeafChildren(string included)
        {
            // The leaf children of tag 10 are 11 and 13, while 12 has a child and is not a leaf.
            // That gives items 501 and 502 but not 503, beside the existing 506.
            var response = PlanItems(included, "|10|", true);

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal("501:1,502:1,506:1", PlanItemIds());
        }
    }
}
