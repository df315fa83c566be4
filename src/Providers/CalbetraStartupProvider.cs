using Galmelio.CRM.Places.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Managers;
using CALBETRA.Managers;
using Unibase.Dependency;
using Unibase.Providers;
using Unibase.Security.Principal;
using Unibase.Data;
using System.Threading.Tasks;
using Unibase.Helpers.LogHelper;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Keys;
using Unibase.Platform.Logging;

namespace CALBETRA.Providers
{
    public class CalbetraStartupProvider : IStartupProvider
    {
        public void Initialize()
        {
            AppIdentity.OnIdentityCreated += AppIdentity_OnIdentityCreated;
        }

        public async Task InitializeAsync()
        {

        }

        private void AppIdentity_OnIdentityCreated(AppIdentity identity)
        {
            try
            {
                var req = new SelectRequest()
                {
                    Identity = identity
                };
                IContactManager contactmanager = DependencyConfig.Resolve<IContactManager>();
                Galmelio.CRM.Contacts.Managers.IContactManager _crmContactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
                IFormManager _formManager = DependencyConfig.Resolve<IFormManager>();
                IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
                string sapcin = contactmanager.GetSapCinAsync(req, identity.UserId).Result;
                var contact = _crmContactManager.GetContactAsync(req, identity.UserId).Result;
                if (!string.IsNullOrEmpty(sapcin))
                {
                    identity.AddSetting("sapcin", sapcin);
                }
                if (((SelectRequest)req).Identity.IsRestrictedUser)
                {
                    IAddressManager _addressManager = DependencyConfig.Resolve<IAddressManager>();
                    Galmelio.CRM.Contacts.Managers.IOrganizationManager orgmgr = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IOrganizationManager>();

                    if (contact.Result != null)
                    {
                        var _addressResult = _addressManager.GetAddressesByContactIdAsync(req, contact.Result.OrganizationId);
                        var organization = orgmgr.GetOrganizationAsync(req, contact.Result.OrganizationId).Result;
                        var AddressAppName = "Galmelio_Platform_Crm_Contacts_App_Contacts";
                        var AddressDuplicateForm = "Galmelio_Crm_Platform_Contacts_Create_Address_contacts_Duplicate";
                        var result = _formManager.GetFormAsync(req, AddressDuplicateForm).Result;
                        var addressappResult = _appManager.GetInstalledAppAsync(req, AddressAppName).Result;

                        if (_addressResult.Result.Result.Count != 0 && addressappResult.Result != null && organization.Result != null
                            && addressappResult.Result.InstalledAppId == organization.Result.InstalledAppId && result.Result != null)
                        {
                            identity.AddSetting("IsHavingAddress", true);
                        }
                        else
                        {
                            identity.AddSetting("IsHavingAddress", false);
                            identity.AddSetting("AddressFormId", result.Result?.FormId);
                            identity.AddSetting("AddressOrganizationId", contact.Result.OrganizationId);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogError(null, ex, null, System.Reflection.MethodBase.GetCurrentMethod());
            }



        }
    }
}
