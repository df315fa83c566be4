// Stand-in for the Unibase/Galmelio host: lookup values, SDK keys and infos that the form API's callers name.
namespace Unibase.Platform
{
    public static partial class StringExtensions
    {
        public static string SafeTrim(this string value) => value?.Trim();
    }

    public partial class TaxRule
    {
        public partial class Lookup
        {
            public const long Active = 1;
        }
    }
}

namespace Unibase.Platform.Core.Infos
{
    public partial class StageStatus
    {
        public partial class Lookup
        {
            public const long Voided = 3;
        }
    }
}

namespace Galmelio.CRM
{
    public partial class SdkKeys
    {
        public partial class Forms
        {
            public const string Organization_In_AdminConsole = "Galmelio.CRM.Organization_In_AdminConsole";
            public const string Organization_In_UserConsole = "Galmelio.CRM.Organization_In_UserConsole";
        }
    }

    /// <summary>A contact's affiliation (a row of galmeliocrm_contactaffts).</summary>
    public partial class AFFT
    {
        public long AFFTId { get; set; }
        public long ContactId { get; set; }
        public long AFFTTypeId { get; set; }
    }

    public partial class AFFTType
    {
        public partial class Lookup
        {
            public const long PartnershipTerraCotta = 1;
        }
    }
}

namespace Galmelio.CRM.Infos
{
    public partial class ContactStatus
    {
        public partial class Lookup
        {
            public const long Blocked = 2;
        }
    }
}

namespace Galmelio.Transact.Payments.Infos
{
    /// <summary>A status of a payment (a row of galmeliotransact_paymentstatuses).</summary>
    public partial class PaymentStatus
    {
        public long PaymentStatusId { get; set; }
        public long RefPaymentId { get; set; }
        public long CalbetraPaymentId { get; set; }
        public long StatusId { get; set; }
        public DateTime StatusDate { get; set; }
        public long SpecificationValueId { get; set; }
        public string ConfirmationNo { get; set; }
        public string Comments { get; set; }

        public partial class Lookup
        {
            public const long Active = 1;
        }
    }
}
