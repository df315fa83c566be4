/*
 * Builds the UniqueKey identifiers of several action providers, grouped in three namespaces. Each
 * key combines a company, a module type, a module and an app part with UniqueType.ActionProvider
 * and a name. CRM and Transact keep those parts in a private nested KeyParameters class, while
 * Paybacks exposes them in a public Keys class. Transact's SAP_InternalTransfer reuses a key from
 * Providers.Resources.ActionProviders instead of building its own.
 */
using Unibase.Platform.Keys;

namespace Galmelio.CRM
{
    public static class Actions
    {
        private static class KeyParameters
        {
            /// <summary>
            /// These fields are static but not readonly. Reassigning one later does not change keys
            /// already built, since each key received the value current when it was constructed.
            /// </summary>
            public static string Company = "Galmelio";
            public static ModuleType ModuleType = ModuleType.Micro;
            public static string Module = "CRM";
            public static string App = "Actions";
        }

        public static UniqueKey Customers = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "Customers");
        public static UniqueKey Calbetra_ItemTagsPreAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "Calbetra_ItemTagsPreAction");
    }
}

namespace Galmelio.Transact
{
    public static class Actions
    {
        private static class KeyParameters
        {
            public static string Company = "Galmelio";
            public static ModuleType ModuleType = ModuleType.Micro;
            public static string Module = "Transact";
            public static string App = "Actions";
        }

        public static UniqueKey SAP_InternalTransfer = Galmelio.Providers.Resources.ActionProviders.SAP_InternalTransfer;
        public static UniqueKey PaymentPortabilityPreAction = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "PaymentPortabilityPreAction");
        public static UniqueKey PaymentPortability = new UniqueKey(KeyParameters.Company, KeyParameters.ModuleType, KeyParameters.Module, KeyParameters.App, UniqueType.ActionProvider, "PaymentPortability");
    }
}

namespace Galmelio.Paybacks
{
    public static class Actions
    {
        /// <summary>
        /// Built from the separate Keys class declared below. Its fields are initialized before
        /// first access, so declaring Keys after Actions makes no difference.
        /// </summary>
        public static UniqueKey CALBETRALoyaltyPoints = new UniqueKey(Keys.Company, Keys.ModuleType, Keys.Module, Keys.App, UniqueType.ActionProvider, "CALBETRALoyaltyPoints");
        public static UniqueKey CouponPreAction = new UniqueKey(Keys.Company, Keys.ModuleType, Keys.Module, Keys.App, UniqueType.ActionProvider, "CouponPreAction");
        public static UniqueKey LoyalityAuditsPortableControl = new UniqueKey(Keys.Company, Keys.ModuleType, Keys.Module, Keys.App, UniqueType.ActionProvider, "LoyalityAuditsPortableControl");
    }

    public static class Keys
    {
        public static string Company = "Galmelio";
        public static ModuleType ModuleType = ModuleType.Micro;
        public static string Module = "Paybacks";
        public static string App = "Actions";
    }

    public static class Indexes
    {
    }

    public static class Statuses
    {
    }
}
