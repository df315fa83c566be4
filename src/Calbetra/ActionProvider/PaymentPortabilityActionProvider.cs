using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public partial class PaymentPortabilityActionProvider : BaseManager, IFormActionProvider
    {
    }
}
