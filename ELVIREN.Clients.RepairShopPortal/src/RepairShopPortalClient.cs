/*
 * Maps each portal operation onto a path relative to the HttpClient's base address, escaping order
 * IDs into the path. Every non-success status is turned into an HttpRequestException by
 * EnsureSuccessStatusCode. Read awaits the call, checks the status, deserializes the JSON body and
 * disposes the response; the ! lets a JSON null body come back as null.
 */
using System.Net.Http.Json;
using ELVIREN.Clients.RepairShopPortal.Contracts;
using ELVIREN.Clients.RepairShopPortal.Dtos.Category;
using ELVIREN.Clients.RepairShopPortal.Dtos.Order;

namespace ELVIREN.Clients.RepairShopPortal;

/// <summary>
/// The portal's calls over an HttpClient whose base address is the portal and whose handlers sign
/// the requests in.
/// </summary>
public class RepairShopPortalClient(HttpClient http) : IRepairShopPortalClient
{
    public Task<RspOrderResponseFull> GetOrderById(string orderId)
        => Read<RspOrderResponseFull>(http.GetAsync($"orders/{Uri.EscapeDataString(orderId)}"));

    public Task<List<RspCategoriesResponse>> GetCategories()
        => Read<List<RspCategoriesResponse>>(http.GetAsync("categories"));

    public async Task SetArrived(string orderId, string note)
    {
        // The note goes out as the JSON object {"note": ...}; the response body is never read.
        using var response = await http.PostAsJsonAsync($"orders/{Uri.EscapeDataString(orderId)}/arrived", new { note });
        response.EnsureSuccessStatusCode();
    }

    public Task<RspOrderResponseFull> UpdateOrder(RspOrderResponseFull order)
        => Read<RspOrderResponseFull>(http.PutAsJsonAsync($"orders/{Uri.EscapeDataString(order.OrderID)}", order));

    /// <summary>
    /// Only the order's ID is sent, in the path and with no body; field changes made on the object
    /// are not transmitted by this call.
    /// </summary>
    public Task<RspOrderResponseFull> CompleteOrder(RspOrderResponseFull order)
        => Read<RspOrderResponseFull>(http.PostAsync($"orders/{Uri.EscapeDataString(order.OrderID)}/complete", null));

    private static async Task<T> Read<T>(Task<HttpResponseMessage> call)
    {
        using var response = await call;
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }
}
