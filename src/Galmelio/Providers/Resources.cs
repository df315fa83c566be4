/*
 * Defines a fixed set of action-provider keys, each built by passing the same company, module
 * type, module and app values plus a distinct name to the UniqueKey constructor. Callers read the
 * keys through Resources.ActionProviders, while the shared values sit in a private nested class
 * that only code inside Resources can reach.
 */
using Unibase.Platform.Keys;

namespace Galmelio.Providers
{
    public class Resources
    {
        public Resources()
        {
        }


        /// <summary>
        /// Holds the four shared values that every key in ActionProviders is built from, so a
        /// change here reaches all of those keys when ActionProviders' static fields are
        /// initialized.
        /// </summary>
        private static class KeyParameters
        {
            public static string Company = "Galmelio";
            public static ModuleType ModuleType = ModuleType.Micro;
            public static string Module = "Actions";
            public static string App = "Actions";
        }

        /// <summary>
        /// The final name argument is the only one that varies between these keys; a new provider
        /// follows the same six-argument pattern with its own name.
        /// </summary>
        public static class ActionProviders
        {
            public static UniqueKey DcItemFtp = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "DcItemFtp");
            public static UniqueKey CalbetraPre = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "CalbetraPre");
            public static UniqueKey Calbetra_Organization = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "Calbetra_Organization");
            public static UniqueKey SAP_PurchaseOrder = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "SAP_PurchaseOrder");
            public static UniqueKey SAP_InternalTransfer = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "SAP_InternalTransfer");

            public static UniqueKey SAP_Invoice = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "SAP_Invoice");
            public static UniqueKey SAP_Dc = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "SAP_Dc");
            public static UniqueKey SAPAutoInvoice = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "SAPAutoInvoice");

            public static UniqueKey Calbetra_PlanItems = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "Calbetra_PlanItems");

            public static UniqueKey UpdateSnoBranch = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "UpdateSnoBranch");
        }
    }
}
