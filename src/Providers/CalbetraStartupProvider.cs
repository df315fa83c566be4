/*
 * Adds per-user settings to each application identity created after startup. The handler gets the
 * contact, form, app, address and organization managers from the dependency container and blocks
 * on their async calls. It stores the user's SAP CIN when one exists. For a restricted user linked
 * to a contact, it records whether that user's organization already has addresses in the contacts
 * app, and if not, what is needed to open the address form. Any exception is logged and swallowed.
 */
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
            // Only identities created after this subscription reach the handler, so Initialize
            // must run before any identity is created.
            AppIdentity.OnIdentityCreated += AppIdentity_OnIdentityCreated;
        }

        /// <summary>
        /// The async phase does nothing; all the work is done by the identity event handler.
        /// </summary>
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
                IContactManager contactManager = DependencyConfig.Resolve<IContactManager>();
                Galmelio.CRM.Contacts.Managers.IContactManager crmContactManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IContactManager>();
                IFormManager formManager = DependencyConfig.Resolve<IFormManager>();
                IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
                // Blocking on Result keeps the event handler synchronous. The contact is fetched
                // for every user, though only restricted users use it.
                string sapcin = contactManager.GetSapCinAsync(req, identity.UserId).Result;
                var contact = crmContactManager.GetContactAsync(req, identity.UserId).Result;
                // A null or empty CIN adds no setting, so code that reads it must handle a missing
                // entry.
                if (!string.IsNullOrEmpty(sapcin))
                {
                    identity.AddSetting("sapcin", sapcin);
                }
                if (req.Identity.IsRestrictedUser)
                {
                    IAddressManager addressManager = DependencyConfig.Resolve<IAddressManager>();
                    Galmelio.CRM.Contacts.Managers.IOrganizationManager organizationManager = DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IOrganizationManager>();

                    // Without a linked contact, no IsHavingAddress setting is added at all.
                    if (contact.Result != null)
                    {
                        var addressResult = addressManager.GetAddressesByContactIdAsync(req, contact.Result.OrganizationId);
                        var organization = organizationManager.GetOrganizationAsync(req, contact.Result.OrganizationId).Result;
                        var addressAppName = "Galmelio_Platform_Crm_Contacts_App_Contacts";
                        var addressDuplicateForm = "Galmelio_Crm_Platform_Contacts_Create_Address_contacts_Duplicate";
                        var formResult = formManager.GetFormAsync(req, addressDuplicateForm).Result;
                        var addressAppResult = appManager.GetInstalledAppAsync(req, addressAppName).Result;

                        // The first Result unwraps the task and the second the response. The value
                        // is true only when at least one address exists, the app, organization and
                        // form are all found, and the organization belongs to the same installed
                        // app instance as the contacts app.
                        if (addressResult.Result.Result.Count != 0 && addressAppResult.Result != null && organization.Result != null
                            && addressAppResult.Result.InstalledAppId == organization.Result.InstalledAppId && formResult.Result != null)
                        {
                            identity.AddSetting("IsHavingAddress", true);
                        }
                        else
                        {
                            // Any failed condition ends up here, and the form id may be null when
                            // the duplicate address form was not found.
                            identity.AddSetting("IsHavingAddress", false);
                            identity.AddSetting("AddressFormId", formResult.Result?.FormId);
                            identity.AddSetting("AddressOrganizationId", contact.Result.OrganizationId);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown to whatever raised the event, so
                // settings added before the failure stay on the identity.
                Logger.LogError(null, ex, null, System.Reflection.MethodBase.GetCurrentMethod());
            }



        }
    }
}
