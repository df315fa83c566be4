/*
 * Holds the action-provider keys this program refers to. Some are built here from one fixed set of
 * company, module type, module and app parts plus a distinct final name; the rest are taken as
 * they stand from other modules' key tables. The fields are public static and not readonly, so
 * reassigning one changes the key that every later reader sees.
 */
using Unibase.Platform.Keys;

namespace CALBETRA.Providers.ActionProviders
{
    public static class Actions
    {
        /// <summary>
        /// Actions' field initializers read these parts once, when Actions is first initialized, so
        /// changing them afterwards leaves keys already built unchanged.
        /// </summary>
        private static class KeyParameters
        {
            public static string Company = "Galmelio";
            public static ModuleType ModuleType = ModuleType.Micro;
            public static string Module = "Actions";
            public static string App = "Actions";
        }

        public static UniqueKey Calbetra_Organization = Galmelio.Providers.Resources.ActionProviders.Calbetra_Organization;
        /// <summary>
        /// Only the last argument tells this key apart from the other keys built here.
        /// </summary>
        public static UniqueKey SprlcPreAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "SprlcPreAction");
        public static UniqueKey Customers = Galmelio.CRM.Actions.Customers;
        public static UniqueKey DcItem = Galmelio.Providers.Resources.ActionProviders.DcItemFtp;
        public static UniqueKey CalbetraContactsPreAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "CalbetraContactsPreAction");
        public static UniqueKey SAPAutoInvoice = Galmelio.Providers.Resources.ActionProviders.SAPAutoInvoice;
        public static UniqueKey UpdateSapIntegration = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "UpdateSapIntegration");
        public static UniqueKey DcItemControl = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "DcItemControl");
        public static UniqueKey SAP_Dc = Galmelio.Providers.Resources.ActionProviders.SAP_Dc;
    }
}
