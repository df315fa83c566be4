/*
 * Tests the payment record lookups and side effects of the ISPRLPaymentManager and
 * CALBETRAPaymentManager methods, each sent as a JSON request through a TestHost. Every test seeds
 * only the rows it needs with Seed and calls a method through Call. It then checks the answered
 * token, or reads the tables back with Scalar. Form-driven handlers get their form ids from the
 * Forms table through FormId.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALBETRA.Tests
{
    public class PaymentRecordTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test works with its own
        /// TestHost.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        /// <summary>
        /// Wraps the method name, its "object" values and its "data" in a request for user 5, and
        /// returns only the "response" token. data is raw JSON text and defaults to the literal
        /// null.
        /// </summary>
        private JToken Call(string method, string values, string data = "null") =>
            _host.Run($$"""{ "user": { "userId": 5, "name": "Asha" }, "method": "{{method}}", "object": {{values}}, "data": {{data}} }""")["response"];

        /// <summary>
        /// Reads a form's id from the Forms table by name and casts it to long, for the formId a
        /// handler expects in the request's data.
        /// </summary>
        private long FormId(string name) => (long)_host.Scalar($"SELECT FormId FROM Forms WHERE Name = '{name}'");

        [Fact]
        public void PaymentRecordIsReadAndLinkedRecordIsCreatedOnce()
        {
            // Payment 7 points to payment 70 and is the only row, so the lookups for 8 and 71 take
            // the not-found paths.
            _host.Seed("INSERT INTO galmeliotransact_sprlpayments (sprlpaymentid, paymentid, paymentstatus) VALUES (7, 70, 'open')");

            Assert.Equal(70, (long)Call("ISPRLPaymentManager.GetPaymentInfo", """{ "sprlpaymentid": 7 }""")["paymentid"]);
            // An unknown sprlpaymentid answers a JSON null, not an error.
            Assert.Equal(JTokenType.Null, Call("ISPRLPaymentManager.GetPaymentInfo", """{ "sprlpaymentid": 8 }""").Type);
            // A record for payment 70 already exists, so row 7 comes back and no row is added.
            Assert.Equal(7, (long)Call("ISPRLPaymentManager.GetLinkedPaymentInfo", """{ "paymentid": 70, "sprlstatus": "new" }""")["sprlpaymentid"]);
            // Payment 71 has no record, so one is created, and its paymentstatus is the sprlstatus
            // sent.
            Assert.Equal("new", (string)Call("ISPRLPaymentManager.GetLinkedPaymentInfo", """{ "paymentid": 71, "sprlstatus": "new" }""")["paymentstatus"]);
            // Two rows, the seeded 7 and the one made for 71, show that the lookup for 70 created
            // nothing and the one for 71 created exactly one.
            Assert.Equal(2L, _host.Scalar("SELECT COUNT(*) FROM galmeliotransact_sprlpayments"));
        }

        [Fact]
        public void PaymentItemRecordsAreReadByItemAndByPayment()
        {
            // Payment 7 owns items 1 and 2, and payment 8 owns item 3 only.
            _host.Seed("INSERT INTO galmeliotransact_sprlpaymentitems (sprlpaymentitemid, sprlpaymentid, invoiceid) VALUES (1, 7, 100), (2, 7, 101), (3, 8, 102)");

            Assert.Equal(101, (long)Call("ISPRLPaymentManager.GetCALBETRAPaymentItemInfo", """{ "sprlpaymentitemid": 2 }""")["invoiceid"]);
            Assert.Equal(2, Call("ISPRLPaymentManager.GetCALBETRAPaymentItemInfoByCALBETRAPaymentId", """{ "sprlpaymentid": 7 }""").Count());
            // The CALBETRAPaymentManager variant selects by payment as well, so payment 8 yields
            // only invoice 102.
            Assert.Equal(new long[] { 102 }, Call("CALBETRAPaymentManager.GetPaymentItemsData", """{ "sprlpaymentid": 8 }""").Select(i => (long)i["invoiceid"]));
        }

        [Fact]
        public void RelatedRecordsAreReadFromTheirForms()
        {
            _host.Seed("""
                INSERT INTO sprlcrm_consultantdetails (consultantdetailid, contactid, consultantid) VALUES (1, 40, 41);
                INSERT INTO galmeliocrm_organizations (organizationid, statusid) VALUES (10, 4);
                INSERT INTO galmeliotransact_sprlsubpayments (sprlsubpaymentid, sprlpaymentid) VALUES (3, 7);
                INSERT INTO sprlcrm_contactdetails (contactdetailid, contactid, sapcin) VALUES (5, 10, 'SAP10');
                """);

            // The request's consultantid 40 matches the row's contactid, and the answer carries
            // that row's consultantid 41.
            Assert.Equal(41, (long)Call("ISPRLPaymentManager.GetConsultantInfo", """{ "consultantid": 40 }""")["consultantid"]);
            Assert.Equal(4, (long)Call("ISPRLPaymentManager.GetOrganizationInfo", """{ "organizationid": 10 }""")["statusid"]);
            Assert.Equal(7, (long)Call("ISPRLPaymentManager.GetSubPaymentInfo", """{ "subpaymentid": 3 }""")["sprlpaymentid"]);
            Assert.Equal("SAP10", (string)Call("CALBETRAPaymentManager.GetContactDetails", """{ "contactdetailsid": 5 }""")["sapcin"]);

            // Removes the organization form row. The repeated read still finds status 4, so
            // GetOrganizationInfo does not need that Forms entry.
            _host.Seed("DELETE FROM Forms WHERE Name = 'Galmelio.CRM.Organization_In_AdminConsole'");
            Assert.Equal(4, (long)Call("ISPRLPaymentManager.GetOrganizationInfo", """{ "organizationid": 10 }""")["statusid"]);
        }

        [Fact]
        public void MappingContactsAreFoundOnEitherSideAndDeleted()
        {
            // Contact 20 is the primary in mapping 1 and the sub contact in mapping 2. Each
            // one-sided lookup therefore finds one row, and the linked lookup finds both.
            _host.Seed("INSERT INTO sprlcrm_mappingprimarycontacts (mappingcontactid, primarycontactid, subcontactid) VALUES (1, 20, 21), (2, 22, 20)");

            Assert.Equal(21, (long)Call("ISPRLPaymentManager.GetMappingContactsByRefPrimaryContactId", """{ "RefPrimaryContactId": 20 }""").Single()["subcontactid"]);
            Assert.Equal(22, (long)Call("ISPRLPaymentManager.GetMappingContactsByRefSubContactId", """{ "RefSubContactId": 20 }""").Single()["primarycontactid"]);
            Assert.Equal(2, Call("ISPRLPaymentManager.GetLinkedMappingContacts", """{ "contactid": 20 }""").Count());

            Call("ISPRLPaymentManager.DeleteMappingContact", """{ "MappingContactId": 1 }""");
            Assert.Equal(new long[] { 2 }, Call("ISPRLPaymentManager.GetLinkedMappingContacts", """{ "contactid": 20 }""").Select(m => (long)m["mappingcontactid"]));
        }

        /// <summary>
        /// Only status 1 sent for a record of the CALBETRA.Payment form writes a payment status
        /// row. Status 2 on that form, or status 1 on the PaymentItems form, writes none.
        /// </summary>
        [Theory]
        [InlineData("CALBETRA.Payment", 1, 1)]
        [InlineData("CALBETRA.Payment", 2, 0)]
        [InlineData("CALBETRA.PaymentItems", 1, 0)]
        public void StatusChangeCreatesPaymentStatusOnlyForActivePayments(string form, int status, long created)
        {
            var result = Call("ISPRLPaymentManager.OnChangeStatusIdEvent",
                $$"""{ "PaymentStatusId": {{status}}, "ConfirmationNo": "C-9", "Comments": "  paid  ", "MopId": 4 }""",
                $$"""{ "formId": {{FormId(form)}}, "recordId": 7 }""");

            // The row must reference record 7 as both refpaymentid and calbetrapaymentid and take
            // MopId 4 as specificationvalueid. Its comments must be trimmed from "  paid  " to
            // "paid".
            Assert.Equal(created, _host.Scalar("SELECT COUNT(*) FROM galmeliotransact_paymentstatuses WHERE refpaymentid = 7 AND calbetrapaymentid = 7 AND statusid = 1 AND specificationvalueid = 4 AND comments = 'paid'"));
            // The handler answers the created row as an object, and JSON null when it writes
            // nothing.
            Assert.Equal(created == 1 ? JTokenType.Object : JTokenType.Null, result.Type);
        }

        [Theory]
        [InlineData(3, 2)]
        [InlineData(1, 0)]
        public void VoidedOrganizationBlocksItsContacts(int refStatus, long blockedStatus)
        {
            // Organization 10 has contacts 11 and 12. Contact 13 belongs to no seeded organization
            // and serves as a control.
            _host.Seed("""
                INSERT INTO galmeliocrm_orgcontacts (orgcontactid, orgid) VALUES (11, 10), (12, 10);
                INSERT INTO galmeliocrm_contacts (contactid, accountid, statusid) VALUES (11, 111, 0), (12, 112, 0), (13, 113, 0);
                """);

            Call("ISPRLPaymentManager.CreateContactAccount", $$"""{ "refstatusid": {{refStatus}} }""",
                $$"""{ "formId": {{FormId("Galmelio.CRM.Organization_In_AdminConsole")}}, "recordId": 10 }""");

            // With refstatusid 3 both linked contacts go to status 2, a sum of 4. With 1 they keep
            // status 0.
            Assert.Equal(blockedStatus * 2, _host.Scalar("SELECT SUM(statusid) FROM galmeliocrm_contacts WHERE contactid IN (11, 12)"));
            Assert.Equal(0L, _host.Scalar("SELECT statusid FROM galmeliocrm_contacts WHERE contactid = 13"));
        }

        /// <summary>
        /// Only the consultant details form creates the partnership row with affttypeid 1 for the
        /// consultant sent. The same call from the payment form creates none.
        /// </summary>
        [Theory]
        [InlineData("CALBETRA.ConsultantDetails", 1)]
        [InlineData("CALBETRA.Payment", 0)]
        public void ConsultantDetailsCreatePartnership(string form, long created)
        {
            Call("CALBETRAPaymentManager.UpdateConsultant", """{ "consultantid": 44 }""", $$"""{ "formId": {{FormId(form)}} }""");

            Assert.Equal(created, _host.Scalar("SELECT COUNT(*) FROM galmeliocrm_contactaffts WHERE contactid = 44 AND affttypeid = 1"));
        }

        [Fact]
        public void ModeIsTheActiveTaxRule()
        {
            // Tax 9 has an inactive row (status 2) and an active one (status 1). Tax 8 adds a row
            // of another tax id.
            _host.Seed("INSERT INTO unibase_taxrules (taxid, statusid, special1) VALUES (9, 2, 'old'), (9, 1, 'UPI'), (8, 1, 'Cash')");

            // Answers the active row's special1, not the inactive 'old' or tax 8's value.
            Assert.Equal("UPI", (string)Call("CALBETRAPaymentManager.GetMode", """{ "taxId": 9 }""")["special1"]);
        }

        [Fact]
        public void CarryForwardListsTheOldOrganizationsMissingProducts()
        {
            // Owner 1 has tags A and B, owner 2 only A, and owner 3 both.
            _host.Seed("INSERT INTO galmeliotransact_products (tagname, ownerid) VALUES ('A', 1), ('B', 1), ('A', 2), ('A', 3), ('B', 3)");

            // Moving from 1 to 2 lists B, the only tag of the old owner missing at the new one.
            Assert.Equal(new[] { "B" }, Call("ISPRLPaymentManager.ProductAlacartCarryForward", """{ "oldorgid": 1, "neworgid": 2 }""").Select(t => (string)t));
            // When nothing is missing, the answer is not empty but holds the single value shown.
            Assert.Equal(new[] { "00001" }, Call("ISPRLPaymentManager.ProductAlacartCarryForward", """{ "oldorgid": 1, "neworgid": 3 }""").Select(t => (string)t));
        }
    }
}
