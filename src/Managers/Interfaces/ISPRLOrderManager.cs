/*
 * Declares a single asynchronous order-item action that takes an ActionRequest and returns its
 * result wrapped in ActionResponse<OrderItem>.
 */
using Galmelio.Transact.Orders.Infos;
using System.Threading.Tasks;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace CALBETRA.Managers.Interfaces
{
    public interface ISPRLOrderManager : IManager
    {
        Task<ActionResponse<OrderItem>> RejectClaimQuantityAsync(ActionRequest arequest, long OrderItemId, decimal OrderQuantity, decimal RejectedQty);
    }
}
