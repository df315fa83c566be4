/*
 * Checks a contact before a scan action goes ahead. ExecuteAsync reads the contact id from the
 * scan parameters and loads that contact's organization record through the resolved contact
 * manager. It returns an error response when no contact id was given, or when a contact whose
 * stage status is empty or CONFIRMED has no SAP CIN. Otherwise it returns success. The identifying
 * properties return fixed values, and AppliedApps ties the provider to the coupon pre-action.
 */
using CALBETRA.Managers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Security;
using Unibase.Security.Principal;

namespace Galmelio.Paybacks.Providers.ActionProviders
{
    public class CALBETRALoyaltyPointsScanActionProvider : BaseFormActionProvider, IScanActionProvider
    {

        /// <summary>
        /// Uses the runtime type's assembly-qualified name, so the value follows the concrete class
        /// even in a subclass.
        /// </summary>
        public string Assembly
        {
            get
            {
                return GetType().AssemblyQualifiedName;
            }
        }

        public string ScanActionName
        {
            get
            {
                return "CALBETRA Loyalty Points Validate Action Provider";
            }
        }

        public string Description
        {
            get
            {
                return "CALBETRA Loyalty Points Validate Action Provider";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.CALBETRALoyaltyPoints;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }
      
        public async Task<SelectResponse<ScanActionResult>> ExecuteAsync(SelectRequest srequest, ScanActionObject obj)
        {
            var dicObj = obj.ParameterList;

            long contactid = 0;
            // A missing key leaves contactid at 0, which the check below turns into the "Please
            // select contact" error.
            if (dicObj.ContainsKey("appliedcontactid"))
            {
                contactid = Convert.ToInt64(dicObj["appliedcontactid"]);
                
            }           

            IContactManager calbetraOrgmanager = DependencyConfig.Resolve<IContactManager>();

            // The lookup runs before the zero check, so it is also made with id 0 when no contact
            // was supplied.
            var organizationinfoResult = await calbetraOrgmanager.GetCalbetraOrgByIdAsync(srequest, contactid);
            var organizationinfo = organizationinfoResult.Result;

            // The checks run in order and a missing contact is reported first. The SAP CIN rule
            // applies only when the stage status is empty or equals CONFIRMED regardless of case,
            // so a contact in any other stage passes without a CIN.
            if (contactid == 0)
            {
                return SelectResponse<ScanActionResult>.CreateErrorResponse("417", "Please select contact");

            }
            else if (string.IsNullOrEmpty(organizationinfo.StageStatusName) || (organizationinfo.StageStatusName.ToUpper() == "CONFIRMED"))
            {
               
                if (string.IsNullOrEmpty(organizationinfo.SapCIN))
                {
                    return SelectResponse<ScanActionResult>.CreateErrorResponse("417", "Contact doesn't exist SAP CIN");

                }
            }

            return SelectResponse<ScanActionResult>.CreateSuccessResponse("success");
        }

        /// <summary>
        /// Each read builds a new list holding only the coupon pre-action key.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.CouponPreAction };
    }
}
