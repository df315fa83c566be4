// Stand-in for the Galmelio Transact and Paybacks modules: items, stocks, DCs, orders, series rules, plans and loyalty audits on host tables.
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Inventory.Infos
{
    public partial class Item
    {
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public long LobId { get; set; }
        public long PriceListId { get; set; }
        public decimal PackCount { get; set; }
        public decimal PackSize { get; set; }
        public int InventoryTypeId { get; set; }
    }

    public partial class ItemAvailability
    {
        public decimal Quantity { get; set; }
    }

    public partial class Lob
    {
        public string LobName { get; set; }
    }

    public partial class Stock
    {
        public long StockId { get; set; }
        public int StockStatusId { get; set; }
    }

    public partial class Dc
    {
        public long DcId { get; set; }
        public string DcNo { get; set; }
        public string RefNo { get; set; }
        public int DcTypeId { get; set; }
        public long OrderId { get; set; }
        public long LobId { get; set; }
        public long ShipFromAddressId { get; set; }
        public long ShipToAddressId { get; set; }
        public long StageId { get; set; }
        public long StageStatusId { get; set; }
        public string VersionGuid { get; set; }
        public long DcInstallAppId { get; set; }
    }

    public partial class DcItem
    {
        public long DcItemId { get; set; }
        public long OrderItemId { get; set; }
        public long OrderId { get; set; }
        public decimal DeliveredQty { get; set; }
        public decimal Out_DeliveredQty { get; set; }
        public decimal DamagedQty { get; set; }
        public long MrpId { get; set; }
        public decimal Mrp { get; set; }
        public long BatchId { get; set; }
    }
}

namespace Galmelio.Transact.Inventory.Requests
{
    public partial class DcItem
    {
        public long DcItemId { get; set; }
        public long DcId { get; set; }
        public int DcTypeId { get; set; }
        public long ItemId { get; set; }
        public long LobId { get; set; }
        public long BranchId { get; set; }
        public long OrderId { get; set; }
        public long OrderItemId { get; set; }
        public decimal Quantity { get; set; }
        public decimal DeliveredQty { get; set; }
        public decimal DamagedQty { get; set; }
        public decimal Packs { get; set; }
        public decimal Pieces { get; set; }
        public long MrpId { get; set; }
        public decimal Mrp { get; set; }
        public long BatchId { get; set; }
        public bool ExchangeDC { get; set; }
        public bool IsFlexibleQty { get; set; }
        public bool IsDirectDc { get; set; }
        public bool AutoMRPAllocation { get; set; }
        public string PurchaseTransferNo { get; set; }
    }
}

namespace Galmelio.Transact.Inventory.Managers
{
    using Galmelio.Transact.Inventory.Infos;

    public partial interface IItemManager : IManager
    {
        Task<SelectResponse<Item>> GetItemBySKUAsync(SelectRequest request, string sku);
        Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long itemId, long branchId, bool includeReserved);
    }

    public partial class ItemManager : BaseManager, IItemManager
    {
        public Task<SelectResponse<Item>> GetItemBySKUAsync(SelectRequest request, string sku) =>
            Task.FromResult(Single<Item>(new Select("galmeliotransact_items").Columns("itemid", "itemname", "lobid", "pricelistid", "packcount", "packsize", "inventorytypeid").Where("sku", sku)));

        /// <summary>The stocks of an item in a branch.</summary>
        public Task<SelectResponse<ItemAvailability>> GetItemAvailabilityAsync(SelectRequest request, long itemId, long branchId, bool includeReserved) =>
            Task.FromResult(Single<ItemAvailability>(new Select("galmeliotransact_stocks").Columns("COUNT(*) AS quantity").Where("itemid", itemId).Where("currentwarehouseid", branchId)));
    }

    public partial interface ILobManager : IManager
    {
        Task<SelectResponse<Lob>> GetLobAsync(SelectRequest request, long lobId);
    }

    public partial class LobManager : BaseManager, ILobManager
    {
        public Task<SelectResponse<Lob>> GetLobAsync(SelectRequest request, long lobId) =>
            Task.FromResult(Single<Lob>(new Select("galmeliotransact_lobs").Columns("lobname").Where("lobid", lobId)));
    }

    public partial interface IDcManager : IManager
    {
        Task<SelectResponse<Stock>> GetStockbySerialNoAsync(SelectRequest request, string serialNo, long itemId = 0, long branchId = 0);
        Task<SelectResponse<Dc>> GetDcAsync(SelectRequest request, long dcId);
        Task<SelectResponse<Dc>> GetDcByDcNoAsync(SelectRequest request, string dcNo);
        Task<SelectResponse<Dc>> GetDcByRefNoAsync(SelectRequest request, string refNo, int dcTypeId);
        Task<SelectResponse<List<DcItem>>> GetDcItembydcIdAsync(SelectRequest request, long dcId);
        Task<SelectResponse<List<DcItem>>> GetDCItemsByItemAsync(SelectRequest request, long dcId, long itemId);
        Task<SelectResponse<DcItem>> GetDCItemsByItemandDcIdAsync(SelectRequest request, long itemId, long dcId);
        Task<ActionResponse> SaveDcItemAsync(ActionRequest request, Requests.DcItem dcItem);
        Task<ActionResponse> DeleteDcItemAsync(ActionRequest request, long dcItemId);
        Task<object> AutoInvoice(ActionRequest request, string description, long dcId, string apiLogId);
    }

    public partial class DcManager : BaseManager, IDcManager
    {
        private static Select Dcs() => new Select("galmeliotransact_dcs")
            .Columns("galmeliotransact_dcs.dcid", "galmeliotransact_dcs.dcno", "galmeliotransact_dcs.refno", "galmeliotransact_dcs.dctypeid", "galmeliotransact_dcs.orderid",
                "galmeliotransact_dcs.lobid", "galmeliotransact_dcs.shipfromaddressid", "galmeliotransact_dcs.shiptoaddressid", "galmeliotransact_dcs.stageid",
                "unibase_stagestatus.refstatusid AS stagestatusid", "galmeliotransact_dcs.versionguid", "galmeliotransact_dcs.installedappid AS dcinstallappid")
            .LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliotransact_dcs.stageid"))
            .LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"));

        private static Select DcItems() => new Select("galmeliotransact_dcitems")
            .Columns("dcitemid", "orderitemid", "orderid", "deliveredqty", "deliveredqty AS out_deliveredqty", "damagedqty", "mrpid", "mrp", "batchid");

        public Task<SelectResponse<Stock>> GetStockbySerialNoAsync(SelectRequest request, string serialNo, long itemId = 0, long branchId = 0) =>
            Task.FromResult(Single<Stock>(new Select("galmeliotransact_stocks").Columns("stockid", "stockstatusid").Where("serialno", serialNo)));

        public Task<SelectResponse<Dc>> GetDcAsync(SelectRequest request, long dcId) => Task.FromResult(Single<Dc>(Dcs().Where("galmeliotransact_dcs.dcid", dcId)));

        public Task<SelectResponse<Dc>> GetDcByDcNoAsync(SelectRequest request, string dcNo) => Task.FromResult(Single<Dc>(Dcs().Where("galmeliotransact_dcs.dcno", dcNo)));

        public Task<SelectResponse<Dc>> GetDcByRefNoAsync(SelectRequest request, string refNo, int dcTypeId) =>
            Task.FromResult(Single<Dc>(Dcs().Where("galmeliotransact_dcs.refno", refNo).Where("galmeliotransact_dcs.dctypeid", dcTypeId)));

        public Task<SelectResponse<List<DcItem>>> GetDcItembydcIdAsync(SelectRequest request, long dcId) => Task.FromResult(List<DcItem>(DcItems().Where("dcid", dcId)));

        public Task<SelectResponse<List<DcItem>>> GetDCItemsByItemAsync(SelectRequest request, long dcId, long itemId) =>
            Task.FromResult(List<DcItem>(DcItems().Where("dcid", dcId).Where("itemid", itemId)));

        public Task<SelectResponse<DcItem>> GetDCItemsByItemandDcIdAsync(SelectRequest request, long itemId, long dcId) =>
            Task.FromResult(Single<DcItem>(DcItems().Where("dcid", dcId).Where("itemid", itemId)));

        public async Task<ActionResponse> SaveDcItemAsync(ActionRequest request, Requests.DcItem dcItem)
        {
            var values = new Dictionary<string, object>
            {
                ["__IsNewEntity"] = dcItem.DcItemId == 0,
                ["__Id"] = dcItem.DcItemId,
                ["dcid"] = dcItem.DcId,
                ["itemid"] = dcItem.ItemId,
                ["orderitemid"] = dcItem.OrderItemId,
                ["orderid"] = dcItem.OrderId,
                ["quantity"] = dcItem.Quantity,
                ["deliveredqty"] = dcItem.DeliveredQty,
                ["damagedqty"] = dcItem.DamagedQty,
                ["packs"] = dcItem.Packs,
                ["pieces"] = dcItem.Pieces,
                ["mrpid"] = dcItem.MrpId,
                ["mrp"] = dcItem.Mrp,
                ["batchid"] = dcItem.BatchId,
                ["lobid"] = dcItem.LobId,
                ["dctypeid"] = dcItem.DcTypeId,
                ["branchid"] = dcItem.BranchId
            };
            var saved = await _repository.SaveAsync(request, new EntityOptions { TableName = "galmeliotransact_dcitems", PkColumn = "dcitemid", Id = dcItem.DcItemId }, values);
            return saved.Status == ResponseStatus.Success ? ActionResponse.CreateSuccessResponse(saved.Message, saved.Result["_Id"]) : ActionResponse.CreateErrorResponse("1", saved.Message);
        }

        public Task<ActionResponse> DeleteDcItemAsync(ActionRequest request, long dcItemId)
        {
            var count = Db.Execute("DELETE FROM galmeliotransact_dcitems WHERE dcitemid = @dcitemid", new[] { new Parameter("dcitemid", dcItemId) });
            return Task.FromResult(ActionResponse.CreateSuccessResponse("Deleted", count));
        }

        /// <summary>Raises the invoice of a DC: the host records the request for its invoicing run.</summary>
        public Task<object> AutoInvoice(ActionRequest request, string description, long dcId, string apiLogId)
        {
            Db.Execute("INSERT INTO galmeliotransact_autoinvoices (description, dcid, apilogid, createddate) VALUES (@description, @dcid, @apilogid, @createddate)",
                new[] { new Parameter("description", description), new Parameter("dcid", dcId), new Parameter("apilogid", apiLogId), new Parameter("createddate", DateTime.UtcNow) });
            return Task.FromResult<object>(Db.LastInsertId());
        }
    }
}

namespace Galmelio.Transact.Orders.Enums
{
    public enum OrderType
    {
        SalesOrder = 1
    }

    public enum InventoryApplyType
    {
        OnOrder = 1,
        OnDc = 2
    }
}

namespace Galmelio.Transact.Orders.Infos
{
    public partial class Order
    {
        public long OrderId { get; set; }
        public string OrderNo { get; set; }
        public int OrderTypeId { get; set; }
        public long OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public long OrgContactId { get; set; }
        public string OrgContactName { get; set; }
        public long SalesPersonId { get; set; }
        public long PaymentMethodId { get; set; }
        public long LobId { get; set; }
        public long BranchId { get; set; }
        public long BillingAddressId { get; set; }
        public bool IsTaxInclusive { get; set; }
        public int RefStatusId { get; set; }
        public long StageId { get; set; }
        public string VersionGuid { get; set; }
        public long InstalledAppId { get; set; }
    }

    public partial class OrderItem
    {
        public long OrderId { get; set; }
        public long ItemId { get; set; }
        public long PriceListId { get; set; }
        public decimal Quantity { get; set; }
        public decimal Packs { get; set; }
        public decimal AvailableQty { get; set; }
        public decimal PackCount { get; set; }
        public decimal PackSize { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal RowTotal { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountPercent { get; set; }
        public bool ExchangeDC { get; set; }
    }

    public partial class OrderTotals
    {
        public decimal TotalAmount { get; set; }
        public decimal TotalTax { get; set; }
        public decimal TotalDiscount { get; set; }
    }
}

namespace Galmelio.Transact.Orders.Requests
{
    public partial class OrderItem
    {
        public long ItemId { get; set; }
        public decimal Quantity { get; set; }
        public decimal PackCount { get; set; }
        public decimal PackSize { get; set; }
        public decimal Packs { get; set; }
        public decimal Pieces { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitPriceWithOutTax { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal DiscountPercent { get; set; }
        public bool ExchangeDC { get; set; }
    }

    public partial class Order
    {
        public bool IsCompositePrice { get; set; }
        public bool IsPiecePrice { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsCalculateTax { get; set; }
        public int OrderTypeId { get; set; }
        public long BranchId { get; set; }
        public long BillingAddressId { get; set; }
        public int InventoryApplyType { get; set; }
        public List<OrderItem> OrderItems { get; set; }
    }
}

namespace Galmelio.Transact.Orders.Managers
{
    using Galmelio.Transact.Orders.Enums;
    using Galmelio.Transact.Orders.Infos;

    public partial interface IOrderManager : IManager
    {
        Task<SelectResponse<Order>> GetOrderAsync(SelectRequest request, long orderId);
        Task<SelectResponse<Order>> GetOrderByOrderNoAsync(SelectRequest request, string orderNo);
        Task<SelectResponse<OrderItem>> GetOrderItemAsync(SelectRequest request, long orderItemId);
        Task<SelectResponse<OrderItem>> GetOrderItembyOrderandItemAsync(SelectRequest request, long orderId, long itemId);
        Task<SelectResponse<List<OrderItem>>> _GetOrderItemsAsync(SelectRequest request, long orderId);
        Task<SelectResponse<InventoryApplyType>> GetInventoryApplyTypeAsync(SelectRequest request, long lobId, OrderType orderType, long branchId);
        Task<ActionResponse<OrderTotals>> GetTotalsAsync(ActionRequest request, Requests.Order order);
        Task<ActionResponse> RefreshTotalsAsync(ActionRequest request, long orderId, bool isNew);
        Task<ActionResponse> _UpdateOrderStatusOnAddedItemAsync(ActionRequest request, long orderId, bool isNew);
        Task<ActionResponse> _RefreshFocItemsAsync(ActionRequest request, long orderId);
        Task<ActionResponse> UpdateOrderStatusIdAsync(ActionRequest request, long orderId, int statusId);
    }

    public partial class OrderManager : BaseManager, IOrderManager
    {
        private static Select Orders() => new Select("galmeliotransact_orders")
            .Columns("galmeliotransact_orders.orderid", "galmeliotransact_orders.orderno", "galmeliotransact_orders.ordertypeid", "galmeliotransact_orders.organizationid",
                "org.contactname AS organizationname", "galmeliotransact_orders.orgcontactid", "con.contactname AS orgcontactname", "galmeliotransact_orders.salespersonid",
                "galmeliotransact_orders.paymentmethodid", "galmeliotransact_orders.lobid", "galmeliotransact_orders.branchid", "galmeliotransact_orders.billingaddressid",
                "galmeliotransact_orders.istaxinclusive", "unibase_stagestatus.refstatusid", "galmeliotransact_orders.stageid", "galmeliotransact_orders.versionguid",
                "galmeliotransact_orders.installedappid")
            .LeftOuterJoin("galmeliocrm_contacts org", Exp.EqColumns("org.contactid", "galmeliotransact_orders.organizationid"))
            .LeftOuterJoin("galmeliocrm_contacts con", Exp.EqColumns("con.contactid", "galmeliotransact_orders.orgcontactid"))
            .LeftOuterJoin("unibase_stages", Exp.EqColumns("unibase_stages.stageid", "galmeliotransact_orders.stageid"))
            .LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"));

        private static Select OrderItems() => new Select("galmeliotransact_orderitems")
            .Columns("orderid", "itemid", "pricelistid", "quantity", "packs", "packcount", "packsize", "unitprice", "rowtotal", "discountvalue", "discountpercent", "exchangedc");

        public Task<SelectResponse<Order>> GetOrderAsync(SelectRequest request, long orderId) =>
            Task.FromResult(Single<Order>(Orders().Where("galmeliotransact_orders.orderid", orderId)));

        public Task<SelectResponse<Order>> GetOrderByOrderNoAsync(SelectRequest request, string orderNo) =>
            Task.FromResult(Single<Order>(Orders().Where("galmeliotransact_orders.orderno", orderNo)));

        public Task<SelectResponse<OrderItem>> GetOrderItemAsync(SelectRequest request, long orderItemId) =>
            Task.FromResult(Single<OrderItem>(OrderItems().Where("orderitemid", orderItemId)));

        public Task<SelectResponse<OrderItem>> GetOrderItembyOrderandItemAsync(SelectRequest request, long orderId, long itemId) =>
            Task.FromResult(Single<OrderItem>(OrderItems().Where("orderid", orderId).Where("itemid", itemId)));

        public Task<SelectResponse<List<OrderItem>>> _GetOrderItemsAsync(SelectRequest request, long orderId) =>
            Task.FromResult(List<OrderItem>(OrderItems().Where("orderid", orderId)));

        /// <summary>Stock moves on the order for sales orders of a branch that holds stock, else on the DC.</summary>
        public Task<SelectResponse<InventoryApplyType>> GetInventoryApplyTypeAsync(SelectRequest request, long lobId, OrderType orderType, long branchId) =>
            Task.FromResult(SelectResponse<InventoryApplyType>.CreateSuccessResponse("Success", orderType == OrderType.SalesOrder ? InventoryApplyType.OnOrder : InventoryApplyType.OnDc));

        /// <summary>Totals of the items: gross less discount, plus tax at the items' tax rate unless the price includes it.</summary>
        public Task<ActionResponse<OrderTotals>> GetTotalsAsync(ActionRequest request, Requests.Order order)
        {
            var totals = new OrderTotals();
            foreach (var item in order.OrderItems)
            {
                var gross = item.Quantity * item.UnitPrice;
                var discount = item.DiscountValue + gross * item.DiscountPercent / 100;
                var rate = order.IsCalculateTax ? Convert.ToDecimal(Db.Table("SELECT taxrate FROM galmeliotransact_items WHERE itemid = @itemid", new[] { new Parameter("itemid", item.ItemId) })
                    .Rows.Cast<System.Data.DataRow>().Select(r => r[0]).FirstOrDefault(v => v != DBNull.Value) ?? 0m) : 0m;
                var tax = order.IsTaxInclusive ? (gross - discount) * rate / (100 + rate) : (gross - discount) * rate / 100;
                totals.TotalDiscount += discount;
                totals.TotalTax += Math.Round(tax, 2);
                totals.TotalAmount += gross - discount + (order.IsTaxInclusive ? 0 : Math.Round(tax, 2));
            }
            return Task.FromResult(ActionResponse<OrderTotals>.CreateSuccessResponse("Totals", totals));
        }

        public Task<ActionResponse> RefreshTotalsAsync(ActionRequest request, long orderId, bool isNew)
        {
            var count = Db.Execute("UPDATE galmeliotransact_orders SET totalamount = (SELECT COALESCE(SUM(rowtotal), 0) FROM galmeliotransact_orderitems WHERE orderid = @orderid), " +
                "taxamount = (SELECT COALESCE(SUM(taxtotal), 0) FROM galmeliotransact_orderitems WHERE orderid = @orderid), " +
                "discountamount = (SELECT COALESCE(SUM(rowdiscount), 0) FROM galmeliotransact_orderitems WHERE orderid = @orderid) WHERE orderid = @orderid",
                new[] { new Parameter("orderid", orderId) });
            return Task.FromResult(count == 0 ? ActionResponse.CreateErrorResponse("1", "Order not found") : ActionResponse.CreateSuccessResponse("Totals refreshed", orderId));
        }

        /// <summary>An order is closed (2) when none of its items is open, else open (1).</summary>
        public Task<ActionResponse> _UpdateOrderStatusOnAddedItemAsync(ActionRequest request, long orderId, bool isNew)
        {
            Db.Execute("UPDATE galmeliotransact_orders SET statusid = CASE WHEN EXISTS (SELECT 1 FROM galmeliotransact_orderitems WHERE orderid = @orderid AND statusid = 1) THEN 1 ELSE 2 END WHERE orderid = @orderid",
                new[] { new Parameter("orderid", orderId) });
            return Task.FromResult(ActionResponse.CreateSuccessResponse("Status updated", orderId));
        }

        /// <summary>Free items (no price) go with the items they are given for: they close when no priced item is open.</summary>
        public Task<ActionResponse> _RefreshFocItemsAsync(ActionRequest request, long orderId)
        {
            var count = Db.Execute("UPDATE galmeliotransact_orderitems SET statusid = 2 WHERE orderid = @orderid AND unitprice = 0 " +
                "AND NOT EXISTS (SELECT 1 FROM galmeliotransact_orderitems WHERE orderid = @orderid AND unitprice <> 0 AND statusid = 1)", new[] { new Parameter("orderid", orderId) });
            return Task.FromResult(ActionResponse.CreateSuccessResponse("Free items refreshed", count));
        }

        public Task<ActionResponse> UpdateOrderStatusIdAsync(ActionRequest request, long orderId, int statusId) =>
            _repository.ExecuteAsync(request, new Update("galmeliotransact_orders").Value("statusid", statusId).Where(Exp.Eq("orderid", orderId)));
    }
}

namespace Galmelio.Transact.Automation.Infos
{
    public partial class SeriesSetting
    {
        public long SeriesId { get; set; }
    }
}

namespace Galmelio.Transact.Automation.Managers
{
    using Galmelio.Transact.Automation.Infos;

    public partial interface IRuleManager : IManager
    {
        Task<SelectResponse<List<SeriesSetting>>> GetSeriesSettingsAsync(SelectRequest request, long lobId, long branchId, long installedAppId);
    }

    public partial class RuleManager : BaseManager, IRuleManager
    {
        public Task<SelectResponse<List<SeriesSetting>>> GetSeriesSettingsAsync(SelectRequest request, long lobId, long branchId, long installedAppId) =>
            Task.FromResult(List<SeriesSetting>(new Select("galmeliotransact_seriessettings").Columns("seriesid").Where("lobid", lobId).Where("branchid", branchId).Where("installedappid", installedAppId)));
    }
}

namespace Galmelio.Transact.Offers
{
    public partial class TagCategory
    {
        public long TagCategoryId { get; set; }
    }

    public partial class TagItem
    {
        public long RefId { get; set; }
    }

    public partial class PlanItem
    {
    }
}

namespace Galmelio.Transact.Offers.Managers
{
    public partial interface ITagManager : IManager
    {
        Task<SelectResponse<TagCategory>> GetTagCategoryAsync(SelectRequest request, string name);
        Task<SelectResponse<List<TagItem>>> GetTagItemsAsync(SelectRequest request, long tagId, long tagCategoryId);
    }

    public partial class TagManager : BaseManager, ITagManager
    {
        public Task<SelectResponse<TagCategory>> GetTagCategoryAsync(SelectRequest request, string name) =>
            Task.FromResult(Single<TagCategory>(new Select("unibasecmn_tagcategories").Columns("tagcategoryid").Where("name", name)));

        public Task<SelectResponse<List<TagItem>>> GetTagItemsAsync(SelectRequest request, long tagId, long tagCategoryId) =>
            Task.FromResult(List<TagItem>(new Select("unibasecmn_tagitems").Columns("refid").Where("tagid", tagId).Where("tagcategoryid", tagCategoryId)));
    }

    public partial interface IOfferManager : IManager
    {
        Task<SelectResponse<PlanItem>> GetPlanItemAsync(SelectRequest request, long planId, long itemId);
    }

    public partial class OfferManager : BaseManager, IOfferManager
    {
        public Task<SelectResponse<PlanItem>> GetPlanItemAsync(SelectRequest request, long planId, long itemId) =>
            Task.FromResult(Single<PlanItem>(new Select("galmeliotransact_planitems").Where("planid", planId).Where("itemid", itemId)));
    }
}

namespace Galmelio.Paybacks.Infos
{
    public partial class LoyaltyAudit
    {
        public long LoyaltyAuditId { get; set; }
    }
}

namespace Galmelio.Paybacks.Managers
{
    using Galmelio.Paybacks.Infos;

    public partial interface ISchemeManager : IManager
    {
        Task<SelectResponse<LoyaltyAudit>> GetLoyaltyAuditByContactIdAndStockIdAsync(SelectRequest request, long contactId, long stockId);
    }

    public partial class SchemeManager : BaseManager, ISchemeManager
    {
        public Task<SelectResponse<LoyaltyAudit>> GetLoyaltyAuditByContactIdAndStockIdAsync(SelectRequest request, long contactId, long stockId) =>
            Task.FromResult(Single<LoyaltyAudit>(new Select("galmeliopaybacks_loyaltyaudits").Columns("loyaltyauditid").Where("contactid", contactId).Where("stockid", stockId)));
    }
}
