using ELVIREN.Clients.RepairShopPortal.Dtos.Category;
using ELVIREN.Clients.RepairShopPortal.Dtos.Order;

namespace ELVIREN.Clients.RepairShopPortal.Contracts;

/// <summary>
/// The repair-shop portal's order and category calls; a call the portal refuses throws.
/// </summary>
public interface IRepairShopPortalClient
{
    Task<RspOrderResponseFull> GetOrderById(string orderId);
    Task<List<RspCategoriesResponse>> GetCategories();
    Task SetArrived(string orderId, string note);
    Task<RspOrderResponseFull> UpdateOrder(RspOrderResponseFull order);
    Task<RspOrderResponseFull> CompleteOrder(RspOrderResponseFull order);
}
