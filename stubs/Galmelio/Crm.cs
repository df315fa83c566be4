// Stand-in for the Galmelio CRM module: contacts, organizations, addresses and branches on host tables.
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.CRM.Contacts.Infos
{
    public partial class Contact
    {
        public string FullName { get; set; }
        public string CIN { get; set; }
        public long OrganizationId { get; set; }
    }

    public partial class OrgContact
    {
        public long OrgId { get; set; }
        public long OrganizationId { get; set; }
    }

    public partial class Manager
    {
        public long EmployeeId { get; set; }
    }
}

namespace Galmelio.CRM.Orgs.Infos
{
    public partial class Organization
    {
        public string OrganizationName { get; set; }
        public long DefaultOrgContactId { get; set; }
        public long InstalledAppId { get; set; }
    }
}

namespace Galmelio.CRM.Contacts.Managers
{
    using Galmelio.CRM.Contacts.Infos;
    using Galmelio.CRM.Orgs.Infos;

    public partial interface IContactManager : IManager
    {
        Task<SelectResponse<Contact>> GetContactAsync(SelectRequest request, long contactId);
        Task<SelectResponse<Contact>> GetContactByUseridAsync(SelectRequest request, long userId);
        Task<SelectResponse<Organization>> GetOrganizationAsync(SelectRequest request, long organizationId);
        Task<SelectResponse<Manager>> GetManagerAsync(SelectRequest request, long lobId, long addressId);
        Task<SelectResponse<Contact>> Select(SelectRequest request);
    }

    public partial class ContactManager : BaseManager, IContactManager
    {
        private static Select Contacts() => new Select("galmeliocrm_contacts")
            .Columns("galmeliocrm_contacts.contactname AS fullname", "galmeliocrm_contacts.cin", "galmeliocrm_orgcontacts.orgid AS organizationid")
            .LeftOuterJoin("galmeliocrm_orgcontacts", Exp.EqColumns("galmeliocrm_orgcontacts.orgcontactid", "galmeliocrm_contacts.contactid"));

        public Task<SelectResponse<Contact>> GetContactAsync(SelectRequest request, long contactId) =>
            Task.FromResult(Single<Contact>(Contacts().Where("galmeliocrm_contacts.contactid", contactId)));

        public Task<SelectResponse<Contact>> GetContactByUseridAsync(SelectRequest request, long userId) => GetContactAsync(request, userId);

        public Task<SelectResponse<Organization>> GetOrganizationAsync(SelectRequest request, long organizationId) =>
            Task.FromResult(Single<Organization>(OrganizationManager.Query().Where("galmeliocrm_organizations.organizationid", organizationId)));

        public Task<SelectResponse<Manager>> GetManagerAsync(SelectRequest request, long lobId, long addressId) =>
            Task.FromResult(Single<Manager>(new Select("galmeliocrm_salesmanagers").Columns("employeeid").Where("lobid", lobId).Where("contactaddressid", addressId)));

        public Task<SelectResponse<Contact>> Select(SelectRequest request) =>
            Task.FromResult(Single<Contact>(new Select().AllColumns().From("(" + Contacts().Columns("galmeliocrm_contacts.contactid AS id") + ") AS CRMCoreContact").Where(request.Filter())));
    }

    public partial interface IOrganizationManager : IManager
    {
        Task<SelectResponse<Organization>> GetOrganizationAsync(SelectRequest request, long organizationId);
    }

    public partial class OrganizationManager : BaseManager, IOrganizationManager
    {
        public static Select Query() => new Select("galmeliocrm_organizations")
            .Columns("galmeliocrm_contacts.contactname AS organizationname", "galmeliocrm_organizations.defaultorgcontactid", "galmeliocrm_organizations.installedappid")
            .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_organizations.organizationid"));

        public Task<SelectResponse<Organization>> GetOrganizationAsync(SelectRequest request, long organizationId) =>
            Task.FromResult(Single<Organization>(Query().Where("galmeliocrm_organizations.organizationid", organizationId)));
    }

    public partial interface IOrgContactManager : IManager
    {
        Task<SelectResponse<OrgContact>> GetOrgContactAsync(SelectRequest request, long orgContactId);
    }

    public partial class OrgContactManager : BaseManager, IOrgContactManager
    {
        public Task<SelectResponse<OrgContact>> GetOrgContactAsync(SelectRequest request, long orgContactId) =>
            Task.FromResult(Single<OrgContact>(new Select("galmeliocrm_orgcontacts").Columns("orgid", "orgid AS organizationid").Where("orgcontactid", orgContactId)));
    }
}

namespace Galmelio.CRM.Places.Infos
{
    public partial class Address
    {
        public long ContactAddressId { get; set; }
        public string AddressName { get; set; }
    }
}

namespace Galmelio.CRM.Places.Managers
{
    using Galmelio.CRM.Places.Infos;

    public partial interface IAddressManager : IManager
    {
        Task<SelectResponse<List<Address>>> GetAddressesByContactIdAsync(SelectRequest request, long contactId);
        Task<SelectResponse<Address>> GetAddressByNameAsync(SelectRequest request, long contactId, string addressName);
    }

    public partial class AddressManager : BaseManager, IAddressManager
    {
        private static Select Addresses(long contactId) => new Select("galmeliocrm_contactaddress").Columns("contactaddressid", "addressname").Where("contactid", contactId);

        public Task<SelectResponse<List<Address>>> GetAddressesByContactIdAsync(SelectRequest request, long contactId) =>
            Task.FromResult(List<Address>(Addresses(contactId)));

        public Task<SelectResponse<Address>> GetAddressByNameAsync(SelectRequest request, long contactId, string addressName) =>
            Task.FromResult(Single<Address>(Addresses(contactId).Where("addressname", addressName)));
    }
}

namespace Galmelio.CRM.Companies.Infos
{
    public partial class Branch
    {
        public long BranchId { get; set; }
        public long CompanyId { get; set; }
        public int BranchTypeId { get; set; }
        public long DefaultWarehouseId { get; set; }
    }
}

namespace Galmelio.CRM.Companies.Managers
{
    using Galmelio.CRM.Companies.Infos;

    public partial interface ICompanyManager : IManager
    {
        Task<SelectResponse<Branch>> GetBranchAsync(SelectRequest request, long branchId);
        Task<SelectResponse<Branch>> GetBranchbyCodeAsync(SelectRequest request, string branchCode);
        Task<SelectResponse<Branch>> GetBranchByShortCodeAsync(SelectRequest request, string shortCode);
    }

    public partial class CompanyManager : BaseManager, ICompanyManager
    {
        private static SelectResponse<Branch> Branch(string column, object value) =>
            Single<Branch>(new Select("galmeliocrm_branches").Columns("branchid", "companyid", "branchtypeid", "defaultwarehouseid").Where(column, value));

        public Task<SelectResponse<Branch>> GetBranchAsync(SelectRequest request, long branchId) => Task.FromResult(Branch("branchid", branchId));

        public Task<SelectResponse<Branch>> GetBranchbyCodeAsync(SelectRequest request, string branchCode) => Task.FromResult(Branch("branchcode", branchCode));

        public Task<SelectResponse<Branch>> GetBranchByShortCodeAsync(SelectRequest request, string shortCode) => Task.FromResult(Branch("shortcode", shortCode));
    }
}
