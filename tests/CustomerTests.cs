/*
 * Runs the customer and contact handlers end to end. Each test seeds rows through TestHost.Seed
 * and sends one JSON call to TestHost.Run. The call carries a user plus a formAction, scanAction
 * or method and an object. The test then checks the returned response token and reads back with
 * TestHost.Scalar the rows the call left behind. Most tests start from the SeedCustomers data set,
 * and their expected values are traced from its organizations, stages, contacts, mappings and
 * sapcin rows. A status of 200 is ResponseStatus.Success (HttpStatusCode.OK), and 417 is
 * ResponseStatus.Error (ExpectationFailed).
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALBETRA.Tests
{
    public class CustomerTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// TestHost and seeds what it needs.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        [Fact]
        public void CustomerContactsRenameWithoutNewNameTakesOrgName()
        {
            // Only contact 10 is seeded here, without the SeedCustomers set, so the rename needs
            // nothing beyond the contact row.
            _host.Seed("INSERT INTO galmeliocrm_contacts (contactid, contactname, legalname) VALUES (10, 'Old', 'Old Legal')");

            // The object has orgname but no chanedcustomername. The apostrophe in the name checks
            // that the quote reaches the table intact.
            var result = _host.Run("""
                { "user": { "userId": 5, "name": "Asha" }, "formAction": "UpdateCalbetraContacts",
                  "object": { "organizationid": 10, "orgname": "O'Brien Traders" }, "pk": 10 }
                """);

            Assert.Equal(200, (int)result["response"]["Status"]);
            // With no new name, both contactname and legalname take orgname.
            Assert.Equal("O'Brien Traders", _host.Scalar("SELECT contactname FROM galmeliocrm_contacts WHERE contactid = 10"));
            Assert.Equal("O'Brien Traders", _host.Scalar("SELECT legalname FROM galmeliocrm_contacts WHERE contactid = 10"));
        }

        /// <summary>Organizations 10-14 (10: empty stage status, 11 and 13: Confirmed, 12: Prospect; 13 has SAP CIN SAP13, 14 no address);
        /// user 5 is a contact of 13, user 6 of 14; consultants 20 (of user 5) and 21, mapped contact 22.</summary>
        private void SeedCustomers()
        {
            // Stage 31 points to stage status 1 (empty name), 32 to status 2 and 33 to status 3,
            // which is how the organizations get the statuses named above. Form 77 is the only
            // form and sits on galmeliocrm_contactaddress. The mapping rows get ids 1 (5 to 22)
            // and 2 (6 to 21), and the mapping tests read these ids back.
            _host.Seed("""
                INSERT INTO unibase_installedapps VALUES (3, 'Galmelio_Platform_Crm_Contacts_App_Contacts', 'galmeliocrm_organizations');
                INSERT INTO unibase_stagestatus VALUES (1, '', 1), (2, 'Confirmed', 2), (3, 'Prospect', 3);
                INSERT INTO unibase_stages VALUES (31, 'New', 1, 3, 1), (32, 'Activated', 2, 3, 2), (33, 'Lead', 3, 3, 3);
                INSERT INTO galmeliocrm_states VALUES (1, 'Kerala');
                INSERT INTO galmeliocrm_cities VALUES (1, 'Kochi');
                INSERT INTO galmeliocrm_contactaddress VALUES (100, 10, 'Main', 1, 1), (101, 11, 'Main', 1, 1), (102, 12, 'Main', 1, 1), (103, 13, 'Main', 1, 1);
                INSERT INTO galmeliocrm_contacts (contactid, contactname, cin, defaultaddressid, refcontactid) VALUES (10, 'Acme', 'CIN10', 100, NULL),
                    (11, 'Beta', 'CIN11', 101, NULL), (12, 'Gamma', 'CIN12', 102, NULL), (13, 'Delta', 'CIN13', 103, NULL), (14, 'Eta', 'CIN14', NULL, NULL),
                    (5, 'Asha', NULL, NULL, NULL), (6, 'Ravi', NULL, NULL, NULL), (20, 'Kiran', NULL, NULL, 5), (21, 'Meera', NULL, NULL, 6), (22, 'Nila', NULL, NULL, NULL);
                INSERT INTO galmeliocrm_organizations (organizationid, stageid, installedappid, versionguid) VALUES (10, 31, 3, 'g10'), (11, 32, 3, 'g11'),
                    (12, 33, 3, 'g12'), (13, 32, 3, 'g13'), (14, 31, 3, 'g14');
                INSERT INTO galmeliocrm_orgcontacts VALUES (5, 13), (6, 14);
                INSERT INTO sprlcrm_contactdetails (contactid, sapcin) VALUES (13, 'SAP13'), (20, 'SAP20'), (21, 'SAP21'), (22, 'SAP22');
                INSERT INTO sprlcrm_mappingprimarycontacts (primarycontactid, subcontactid) VALUES (5, 22), (6, 21);
                INSERT INTO unibasecmn_groupwisetags VALUES (7, 1, 13);
                INSERT INTO Forms (FormId, Name, DBTableName) VALUES (77, 'Galmelio_Crm_Platform_Contacts_Create_Address_contacts_Duplicate', 'galmeliocrm_contactaddress');
                """);
        }

        /// <summary>
        /// The call text must be bare JSON members without braces, because it is spliced after the
        /// user member. Only the response part of the result is returned.
        /// </summary>
        private JToken Response(string call, string user = """{ "userId": 5, "name": "Asha" }""") =>
            _host.Run("{ \"user\": " + user + ", " + call + " }")["response"];

        /// <summary>
        /// The column and id are spliced into the SQL text. The value is returned as a string so
        /// tests compare it with string literals.
        /// </summary>
        private string Name(string column, long contactId) => _host.Scalar($"SELECT {column} FROM galmeliocrm_contacts WHERE contactid = {contactId}").ToString();

        /// <summary>
        /// In the first case contact 11's name differs from the new legal name only by a space, and
        /// that already counts as taken. Contact 10's name then gets its own cin appended after a
        /// dash. In the second case there is no clash, so the name is the legal name unchanged.
        /// </summary>
        [Theory]
        [InlineData("O'Brien Trad ers", "O'Brien Traders-CIN10")]
        [InlineData("Someone Else", "O'Brien Traders")]
        public void OrganizationLegalNameIsMadeUniqueWithOwnCin(string otherName, string expected)
        {
            SeedCustomers();
            // Doubling the apostrophe escapes it inside the SQL string literal.
            _host.Seed($"UPDATE galmeliocrm_contacts SET contactname = '{otherName.Replace("'", "''")}' WHERE contactid = 11");

            var response = Response("""
                "formAction": "Calbetra_Organization", "object": { "legalname": "O'Brien Traders", "organizationid": 10 }, "pk": 10
                """);

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal(10, (long)response["Result"]["PkValue"]);
            // The echoed request object and the stored legalname keep the value without the cin
            // suffix.
            Assert.Equal("O'Brien Traders", (string)response["Result"]["Obj"]["RequestObj"]["legalname"]);
            Assert.Equal(expected, Name("contactname", 10));
            Assert.Equal("O'Brien Traders", Name("legalname", 10));
        }

        /// <summary>
        /// With chanedcustomername, both actions set contactname to the new name and legalname to
        /// orgname. Without it, UpdateCalbetra leaves contact 10 as seeded: name Acme and a
        /// legalname that SeedCustomers never sets, read back as empty.
        /// </summary>
        [Theory]
        [InlineData("UpdateCalbetra", """, "chanedcustomername": "Shop's" """, "Shop's", "Legal Co")]
        [InlineData("UpdateCalbetra", "", "Acme", "")]
        [InlineData("UpdateCalbetraContacts", """, "chanedcustomername": "Shop's" """, "Shop's", "Legal Co")]
        public void CustomerRenameTakesNewNameAndOrgName(string action, string newName, string contactName, string legalName)
        {
            SeedCustomers();

            // In this $$ raw string, {{action}} and {{newName}} interpolate while single braces
            // stay JSON. newName is either empty or a member with a leading comma appended to the
            // object.
            var response = Response($$"""
                "formAction": "{{action}}", "object": { "organizationid": 10, "orgname": "Legal Co" {{newName}} }, "pk": 10
                """);

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal(contactName, Name("contactname", 10));
            Assert.Equal(legalName, Name("legalname", 10));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SapCodeIsSavedAndCustomerActivated(bool hasDetails)
        {
            SeedCustomers();
            if (hasDetails)
                _host.Seed("INSERT INTO sprlcrm_contactdetails (contactid, sapcin) VALUES (10, 'OLD')");

            var response = Response("""
                "formAction": "Sap Integration", "object": { "contactid": 0, "cin": "CIN10", "sapcin": "SAP10" }
                """);

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal("SAP10", _host.Scalar("SELECT group_concat(sapcin) FROM sprlcrm_contactdetails WHERE contactid = 10"));
            Assert.Equal(32L, _host.Scalar("SELECT stageid FROM galmeliocrm_organizations WHERE organizationid = 10"));
            Assert.Equal(31L, _host.Scalar("SELECT stageid FROM galmeliocrm_organizations WHERE organizationid = 14"));
        }

        [Theory]
        [InlineData("Gold", 13L, 7L)]
        [InlineData("0", "SAP13", null)]
        public void ItemTagsTakeCustomerAndGroupTagBySapCode(string tagName, object refId, object groupwiseTagId)
        {
            SeedCustomers();

            var response = Response($$"""
                "formAction": "UpdateCalbetra_ItemTags", "object": { "tagname": "{{tagName}}", "refid": "SAP13" }
                """);

            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal(refId, ((JValue)response["Result"]["Obj"]["refid"]).Value);
            // The null-conditional makes a missing member compare equal to null, just as a JSON
            // null does.
            Assert.Equal(groupwiseTagId, ((JValue)response["Result"]["Obj"]["groupwisetagid"])?.Value);
        }

        [Theory]
        [InlineData("""
            "formAction": "Sap Integration", "object": { "contactid": 13, "cin": "NONE", "sapcin": "SAP99" }
            """, " Customer Not Found")]
        [InlineData("""
            "formAction": "UpdateCalbetra_ItemTags", "object": { "tagname": "Gold", "refid": "SAP99" }
            """, "SapCode Or Lob Of Customer Not found")]
        public void SapCodeFormsAnswerErrorForUnknownCustomer(string call, string message)
        {
            SeedCustomers();

            var response = Response(call);

            Assert.Equal(417, (int)response["Status"]);
            Assert.Equal(message, (string)response["Message"]);
            // The table still holds only the four seeded sapcin values, so a failed call writes
            // nothing.
            Assert.Equal("SAP13,SAP20,SAP21,SAP22", _host.Scalar("SELECT group_concat(sapcin) FROM sprlcrm_contactdetails"));
        }

        [Theory]
        [InlineData(0, 417, "Please select contact")]
        [InlineData(10, 417, "Contact doesn't exist SAP CIN")]
        [InlineData(12, 200, "success")]
        [InlineData(13, 200, "success")]
        public void LoyaltyScanNeedsSapCinOfEmptyOrConfirmedOrganization(long contactId, int status, string message)
        {
            SeedCustomers();

            var response = Response($$"""
                "scanAction": "CALBETRA Loyalty Points Validate Action Provider", "object": { "appliedcontactid": {{contactId}} }
                """);

            Assert.Equal(status, (int)response["Status"]);
            Assert.Equal(message, (string)response["Message"]);
        }

        [Theory]
        [InlineData(5, false, """{"sapcin":"SAP13"}""")]
        [InlineData(5, true, """{"sapcin":"SAP13","IsHavingAddress":true}""")]
        [InlineData(6, true, """{"IsHavingAddress":false,"AddressFormId":77,"AddressOrganizationId":14}""")]
        public void SignInSetsSapCinAndAddressSettings(long userId, bool restricted, string settings)
        {
            SeedCustomers();

            var result = _host.Run($$"""{ "user": { "userId": {{userId}}, "name": "U", "isRestrictedUser": {{(restricted ? "true" : "false")}} } }""");

            Assert.Equal(settings, result["identity"]["settings"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Theory]
        [InlineData("galmelio_calbetra_contacts_getsapcin", """{ "userid": 5 }""", "\"SAP13\"")]
        [InlineData("galmelio_calbetra_contacts_getsapcin", """{ "userid": 6 }""", "null")]
        [InlineData("galmelio_calbetra_contacts_getorgcontacts", """{ "orgcontactid": 5 }""",
            """{ "OrganizationId": 13, "SAPCIN": "SAP13", "ContactName": "Asha", "OrganizationName": "Delta", "OrgStatusId": 2 }""")]
        [InlineData("IContactManager.GetOrganizationBySAPCinAsync", """{ "SAPCin": "SAP13" }""", "13")]
        [InlineData("IContactManager.GetOrganizationBySAPCinAsync", """{ "SAPCin": "SAP99" }""", "0")]
        [InlineData("IContactManager.GetCalbetraOrgByIdAsync", """{ "OrgId": 13 }""",
            """{ "OrganizationName": "Delta", "StageStatusName": "Confirmed", "SapCIN": "SAP13", "DefaultAddressId": 103, "StateName": "Kerala", "CityName": "Kochi" }""")]
        public void ContactLookupsReadOrganizationAndSapCin(string method, string args, string expected)
        {
            SeedCustomers();

            var response = Response($"\"method\": \"{method}\", \"object\": {args}");

            var wanted = JToken.Parse(expected);
            // An object expectation checks only its listed fields of Result. A scalar expectation
            // is compared with the whole response token, which for these lookups is the bare
            // value: null for user 6, 0 for an unknown sapcin.
            if (wanted is JObject fields)
                foreach (var field in fields.Properties())
                    Assert.Equal(field.Value, response["Result"][field.Name], JToken.EqualityComparer);
            else
                Assert.Equal(wanted, response, JToken.EqualityComparer);
        }

        [Fact]
        public void MappingContactsCarryTheirMappingId()
        {
            SeedCustomers();

            var response = Response("\"method\": \"IContactManager.GetMappingContactsAsync\", \"object\": {}");

            // Contact 21 carries mapping id 2 and contact 22 id 1, which matches the order the
            // mappings were seeded in.
            Assert.Equal("Meera=2 Nila=1", string.Join(" ", response["Result"].Select(o => o["SubContactName"] + "=" + o["MappingPrimaryContactId"])));
        }

        [Theory]
        [InlineData("""{ "userId": 5, "name": "Asha" }""", "", "Kiran(SAP20)=SAP20 Nila(SAP22)=SAP22 Asha(SAP13)=SAP13")]
        [InlineData("""{ "userId": 5, "name": "Asha" }""", "Nil", "Nila(SAP22)=SAP22 Asha(SAP13)=SAP13")]
        [InlineData("""{ "userId": 5, "name": "Asha", "isAdmin": true }""", "undefined",
            "Delta(SAP13)=SAP13 Kiran(SAP20)=SAP20 Meera(SAP21)=SAP21 Nila(SAP22)=SAP22 Asha(SAP13)=SAP13")]
        [InlineData("""{ "userId": 7, "name": "Nobody" }""", "", "No Data found=0")]
        public void MappingContactsAutocompleteListsConsultantsMappingsAndOwnSapCin(string user, string term, string expected)
        {
            SeedCustomers();

            var response = Response($$"""
                "method": "galmelio_calbetra_contacts_getmappingcontacts", "object": { "term": "{{term}}", "authtoken": "t" }
                """, user);

            Assert.Equal(expected, string.Join(" ", response["Result"].Select(o => o["Text"] + "=" + o["Value"])));
        }
    }
}
