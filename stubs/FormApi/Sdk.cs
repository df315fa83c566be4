// Stand-in for the Unibase/Galmelio host: the SdkStore that a request hands to plug-ins (Transact, CRM, Product).
using Galmelio.CRM;
using Galmelio.Transact.Payments.Infos;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;

namespace Unibase.Platform.Sdk
{
    public partial class SdkStore
    {
        public TransactSdk Transact { get; } = new TransactSdk();
        public CrmSdk CRM { get; } = new CrmSdk();
        public ProductSdk Product { get; } = new ProductSdk();
    }

    public partial class TransactSdk
    {
        /// <summary>Records a payment's status; answers it with its new PaymentStatusId.</summary>
        public async Task<PaymentStatus> CreatePaymentStatus(ActionRequest action, PaymentStatus status)
        {
            status.PaymentStatusId = await Form.InsertRow(action, "galmeliotransact_paymentstatuses", new Dictionary<string, object>
            {
                ["refpaymentid"] = status.RefPaymentId,
                ["calbetrapaymentid"] = status.CalbetraPaymentId,
                ["statusid"] = status.StatusId,
                ["statusdate"] = status.StatusDate,
                ["specificationvalueid"] = status.SpecificationValueId,
                ["confirmationno"] = status.ConfirmationNo,
                ["comments"] = status.Comments
            });
            return status;
        }
    }

    public partial class CrmSdk
    {
        private static SqliteDbContext Db => DependencyConfig.Resolve<SqliteDbContext>();

        /// <summary>The contacts of an organization that have an account.</summary>
        public Task<List<dynamic>> GetContactsByOrgId(ActionRequest action, long orgId) =>
            Task.FromResult(FormRecord.Read(@"
                SELECT  galmeliocrm_contacts.*
                FROM    galmeliocrm_contacts
                INNER JOIN galmeliocrm_orgcontacts ON galmeliocrm_orgcontacts.orgcontactid = galmeliocrm_contacts.contactid
                WHERE   galmeliocrm_orgcontacts.orgid = @orgid AND galmeliocrm_contacts.accountid IS NOT NULL",
                new Parameter("orgid", orgId)).ToList<dynamic>());

        /// <summary>Writes the status of the contacts of an account.</summary>
        public Task<int> UpdateContactStatus(ActionRequest action, long accountId, long statusId) =>
            Task.FromResult(Db.Execute("UPDATE galmeliocrm_contacts SET statusid = @statusid WHERE accountid = @accountid",
                new[] { new Parameter("accountid", accountId), new Parameter("statusid", statusId) }));

        public async Task<AFFT> CreateContactAFFT(ActionRequest action, AFFT afft)
        {
            afft.AFFTId = await Form.InsertRow(action, "galmeliocrm_contactaffts", new Dictionary<string, object>
            {
                ["contactid"] = afft.ContactId,
                ["affttypeid"] = afft.AFFTTypeId
            });
            return afft;
        }
    }

    public partial class ProductSdk
    {
        /// <summary>The tagged products, with the caller's condition (" and OwnerId = 5") appended to the WHERE.</summary>
        public Task<List<dynamic>> GetProductNameBySource(string whereSuffix) =>
            Task.FromResult(FormRecord.Read(@"
                SELECT  productid, productname, tagname, ownerid
                FROM    galmeliotransact_products
                WHERE   tagname IS NOT NULL" + whereSuffix).ToList<dynamic>());
    }
}
