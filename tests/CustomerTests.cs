using Xunit;

namespace CALBETRA.Tests
{
    public class CustomerTests
    {
        private readonly TestHost _host = new TestHost();

        [Fact]
        public void CustomerContactsRenameWithoutNewNameTakesOrgName()
        {
            _host.Seed("INSERT INTO galmeliocrm_contacts (contactid, contactname, legalname) VALUES (10, 'Old', 'Old Legal')");

            var result = _host.Run("""
                { "user": { "userId": 5, "name": "Asha" }, "formAction": "UpdateCalbetraContacts",
                  "object": { "organizationid": 10, "orgname": "O'Brien Traders" }, "pk": 10 }
                """);

            Assert.Equal(200, (int)result["response"]["Status"]);
            Assert.Equal("O'Brien Traders", _host.Scalar("SELECT contactname FROM galmeliocrm_contacts WHERE contactid = 10"));
            Assert.Equal("O'Brien Traders", _host.Scalar("SELECT legalname FROM galmeliocrm_contacts WHERE contactid = 10"));
        }
    }
}
