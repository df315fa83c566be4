/*
 * Exposes an action that reduces an order item's quantity by a rejected amount inside one request
 * transaction. It reads the item and its parent order, then splits the remaining quantity into
 * whole packs and loose pieces. It prices that remaining quantity through the order manager,
 * writes the new row values, and refreshes the parent order's status, free items and totals. It
 * then appends a rejection log row. Each failure path rolls back and each success path commits,
 * but only when this call opened the transaction, so a transaction begun by a caller is left to
 * that caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Unibase.Platform.Utilities;
using Unibase.Platform.Data.Attributes;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Objects;
using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.DataSources.Enums;
using Unibase.Platform.ApiGateways;
using Unibase.Platform;
using Unibase.Backup.DAL;
using Unibase.Backup.Admin.Managers;
using Unibase.Backup.DAL.Models;
using Unibase.Backup.BAL.Infos;
using Unibase.Platform.Utilities.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Galmelio.CRM.Utilities;
using Galmelio.CRM;
using Galmelio.CRM.Responses;
using Unibase.Core.Utilities;
using Galmelio.CRM.Utilities.Enums;
using Unibase.Core.Shared.Enums;
using Galmelio.CRM.Utilities.Contracts;
using Galmelio.CRM.Contracts.Managers;
using Galmelio.Transact.Enums;
using Galmelio.Transact.Utilities;
using Unibase.Platform.DataSources.Enums;
using Unibase.Backup.Admin.Managers.DataSources;
using Galmelio.Transact;
using Galmelio.CRM.DataSources;
using CALBETRA.Managers.Interfaces;
using Unibase.Platform.DataSources;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Products.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Infos.Default;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Core.Managers.DataOverlay;
using Unibase.Platform.Helpers;

namespace CALBETRA.Managers
{
    /// <summary>
    /// Resolves its repository and order manager from the dependency container on each call rather
    /// than holding them as fields, so the class keeps no state between requests.
    /// </summary>
    internal class CALBETRAOrderManager : BaseManager, ISPRLOrderManager
    {
        /// <summary>
        /// The attribute publishes the method as the "rejectclaimquantity" API; ParamName1 to
        /// ParamName3 bind positionally to OrderItemId, OrdQuantity and RejectedQty.
        /// </summary>
        [ActionMethod(PackageName = "galmelio", AppName = "calbetra", ModuleName = "salesclaim", UniqueName = "galmelio_calbetra_salesclaim_rejectclaimquantitybyorderitemid", MethodName = "rejectclaimquantity", ApiName = "rejectclaimquantity", Description = "reject claim quantity by orderitemid", ParamName1 ="orderitemid", ParamName2 ="qunatity", ParamName3 ="rejectedqty")]
        public async Task<ActionResponse<OrderItem>> RejectClaimQuantityAsync(ActionRequest arequest, long OrderItemId, decimal OrdQuantity, decimal RejectedQty)
        {
            // Declared outside the try so the finally block can dispose it even when
            // BeginTransactionAsync or a later await throws; exceptions are not caught here and
            // propagate after disposal.
            RequestTransaction requestTransaction = null;
            try
            {
                requestTransaction = await arequest.BeginTransactionAsync("RejectClaimQuantityAsync");
                var repo = DependencyConfig.Resolve<IRepository>();
               var OrderManager = DependencyConfig.Resolve<IOrderManager>();
                SelectRequest sreq = SelectRequest.FromRequest(arequest);
                // The item's stored Quantity, not the OrdQuantity argument, is the base the
                // rejection is taken from.
                var OrderResp = await OrderManager.GetOrderItemAsync(sreq, OrderItemId);
                if (OrderResp.Result != null)
                {
                    var OrderQty = OrderResp.Result.Quantity;

                    // Despite its name, packs holds the remaining base quantity, for example 25
                    // ordered minus 7 rejected leaves 18.
                    decimal packs = 0;
                    // Equality is allowed, so rejecting the full quantity leaves zero, which later
                    // sets status 2.
                    if (OrderQty >= RejectedQty)
                    {
                        packs = OrderQty - RejectedQty;
                    }
                    else
                    {
                        if (requestTransaction.StartedLocal)
                            await arequest.RollbackTransactionAsync("RejectClaimQuantityAsync");
                        return ActionResponse<OrderItem>.CreateErrorResponse("1", "Rejected Quantity must be less than Order Quanity");
                    }

                    var IsCompositePrice = false;
                    var IsPiecePrice = false;
                    var IsCalculateTax = true;
                    var TargetOrderResp = new SelectResponse<Order>();
                    var TargetOrderItems = new List<Galmelio.Transact.Orders.Requests.OrderItem>();
                    var OrderItemObj = OrderResp.Result;
                    var TargetOrderId = OrderItemObj.OrderId;
                    // An item whose OrderId is 0 has no parent order to reprice or refresh, so the
                    // call stops before any write.
                    if (TargetOrderId != 0)
                    {
                        TargetOrderResp = await OrderManager.GetOrderAsync(sreq, TargetOrderId);
                    }
                    else
                    {
                        if (requestTransaction.StartedLocal)
                            await arequest.RollbackTransactionAsync("RejectClaimQuantityAsync");
                        return ActionResponse<OrderItem>.CreateErrorResponse("1", "Order Not Found");
                    }


                    // PackCount and PackSize must both be non-zero, or this decimal division
                    // throws. With 18 remaining, PackCount 2 and PackSize 4, one pack holds 8, so
                    // Math.Floor(18 / 8) gives 2 whole packs.
                    decimal wholePacks = Math.Floor(packs / (OrderItemObj.PackCount * OrderItemObj.PackSize));

                    // The leftover after whole packs is converted to pieces and rounded away from
                    // zero. Continuing the example, (18 - 16) / 4 = 0.5 rounds to 1 piece.
                    decimal pieces = RoundHelper.AwayFromZero(((packs - wholePacks * OrderItemObj.PackCount * OrderItemObj.PackSize) / OrderItemObj.PackSize), 0);
                    var TargetOrderItem = new Galmelio.Transact.Orders.Requests.OrderItem()
                    {
                        PackCount = OrderItemObj.PackCount,
                        PackSize = OrderItemObj.PackSize,
                        Packs = wholePacks,
                        Pieces = pieces,
                        UnitPrice = OrderItemObj.UnitPrice,
                        UnitPriceWithOutTax = OrderItemObj.UnitPrice,
                        DiscountValue = OrderItemObj.DiscountValue,
                        DiscountPercent = OrderItemObj.DiscountPercent,
                        ExchangeDC = OrderItemObj.ExchangeDC,
                        Quantity = packs,
                        ItemId = OrderItemObj.ItemId
                    };
                    // The order request carries only this one item, so the totals returned for it
                    // describe this row alone, not the whole order.
                    TargetOrderItems.Add(TargetOrderItem);
                    // Enum.Parse accepts the numeric string of OrderTypeId and maps it to
                    // OrderType. The order's LobId, type and BranchId choose the inventory apply
                    // type passed into the totals calculation.
                    var inventoryType = await OrderManager.GetInventoryApplyTypeAsync(sreq, TargetOrderResp.Result.LobId, Enum.Parse<OrderType>(TargetOrderResp.Result.OrderTypeId.ToString()), TargetOrderResp.Result.BranchId);

                    Galmelio.Transact.Orders.Requests.Order orderReq = new Galmelio.Transact.Orders.Requests.Order()
                    {
                        IsCompositePrice = IsCompositePrice,
                        IsPiecePrice = IsPiecePrice,
                        IsTaxInclusive = TargetOrderResp.Result.IsTaxInclusive,
                        IsCalculateTax = IsCalculateTax,
                        OrderTypeId = TargetOrderResp.Result.OrderTypeId,
                        BranchId = TargetOrderResp.Result.BranchId,
                        BillingAddressId = TargetOrderResp.Result.BillingAddressId,
                        InventoryApplyType = (int)inventoryType.Result,
                        OrderItems = TargetOrderItems
                    };
                    // Tax is always calculated here, and composite and piece pricing are off,
                    // whatever the stored item used. Only the tax-inclusive flag is taken from the
                    // order.
                    var TotalsResp = await OrderManager.GetTotalsAsync(arequest, orderReq);
                    var TotalAmount = TotalsResp.Result.TotalAmount;
                    var TotalTax = TotalsResp.Result.TotalTax;
                    var TotalDiscount = TotalsResp.Result.TotalDiscount;
                    int orderstatusId = 1;
                    if (packs == decimal.Zero)
                    {
                        orderstatusId = 2;
                    }
                    // Overwrites the item row with the repriced totals, the remaining quantity and
                    // its pack/piece split, matching the single row by orderitemid.
                    var cmd = new Unibase.Data.Sql.Update("galmeliotransact_orderitems")
                       .Values(new Dictionary<string, object>
                       {
                        { "rowtotal", TotalAmount },
                         { "taxtotal", TotalTax },
                        { "rowdiscount", TotalDiscount },
                        { "quantity", packs},
                        { "statusid", orderstatusId},
                        {"packs",wholePacks},
                        {"pieces",pieces}
                       }).Where(Exp.Eq("orderitemid", OrderItemId));
                    var resp = await repo.ExecuteAsync(arequest, cmd);
                    if (resp.Status == ResponseStatus.Failure)
                    {
                        if (requestTransaction.StartedLocal)
                            await arequest.RollbackTransactionAsync("RejectClaimQuantityAsync");
                        return ActionResponse<OrderItem>.CreateErrorResponse("1", resp.Message);
                    }

                    // The order-level status update runs only when the order's RefStatusId is not
                    // 1. It must follow the item update so it sees the reduced quantity.
                    if (TargetOrderResp.Result.RefStatusId != 1)
                    {
                        await OrderManager._UpdateOrderStatusOnAddedItemAsync(arequest, TargetOrderResp.Result.OrderId, false);
                    }
                     // Free items are refreshed before the order totals are recomputed, so the
                     // totals include any free-item changes caused by the lower quantity.
                     await OrderManager._RefreshFocItemsAsync(arequest, TargetOrderResp.Result.OrderId);

                    // Recomputes the whole order's totals from its stored items after the row
                    // above was changed; a failure here undoes the item update through the
                    // rollback.
                    var orderResp = await OrderManager.RefreshTotalsAsync(arequest, TargetOrderResp.Result.OrderId, false);
                    if (orderResp.Status == ResponseStatus.Failure)
                    {
                        if (requestTransaction.StartedLocal)
                            await arequest.RollbackTransactionAsync("RejectClaimQuantityAsync");
                        return ActionResponse<OrderItem>.CreateErrorResponse("1", orderResp.Message);
                    }
                    // Describes a new row for the log table with an identity key, so Id 0 lets the
                    // database assign the key.
                    var table = new EntityOptions
                    {
                        Id = 0,
                        IsIdentity = true,
                        IsNewEntity = true,
                        TableName = "calbetra_claimitemrejectionlog",
                        PkColumn = "claimitemrejectionlogid",
                        IsExcludeFromAudit = false
                    };
                    // Declared dynamic, so each Add below is bound at run time against the
                    // dictionary. The "__Id" and "__IsNewEntity" entries repeat the insert
                    // settings of the EntityOptions inside the column data passed to SaveAsync.
                    dynamic Colums = new Dictionary<string, object>();
                    Colums.Add("orderitemid", OrderItemId);
                    // Logs the quantity before rejection and the amount rejected, so the remaining
                    // quantity can be derived from this row.
                    Colums.Add("actualquantity", OrderQty);
                    Colums.Add("rejectedquantity", RejectedQty);
                    Colums.Add("createdby", arequest.Identity.UserId);
                    Colums.Add("__Id",0);
                    Colums.Add("__IsNewEntity", true);
                    Colums.Add("statusid",0);
                    var respRec = await repo.SaveAsync(arequest, table, Colums);
                    if (respRec.Status == ResponseStatus.Failure)
                    {
                        if (requestTransaction.StartedLocal)
                            await arequest.RollbackTransactionAsync("RejectClaimQuantityAsync");
                        return ActionResponse<OrderItem>.CreateErrorResponse("1", respRec.Message);
                    }
                }
                else
                {
                    if (requestTransaction.StartedLocal)
                        await arequest.RollbackTransactionAsync("RejectClaimQuantityAsync");
                    return ActionResponse<OrderItem>.CreateErrorResponse("1", "Order Item Not Found");
                }
                // Reached only after every write has succeeded.
                if (requestTransaction.StartedLocal)
                    await arequest.CommitTransactionAsync("RejectClaimQuantityAsync");
                // A success carries no OrderItem payload; callers get only the message.
                return ActionResponse<OrderItem>.CreateSuccessResponse("Rejected Quantity Updated Successfully", null);
            }
            finally
            {
                // Null-conditional, because BeginTransactionAsync may throw before the variable is
                // assigned.
                requestTransaction?.Dispose();
            }
        }
    }
}
