// Stand-in for the repair-shop portal, a server that can't be had here: one login, the orders
// and the categories held in memory, loaded from seed/portal.json, served under /portal/.
using System.Text.Json;
using ELVIREN.Clients.RepairShopPortal.Dtos.Category;
using ELVIREN.Clients.RepairShopPortal.Dtos.Order;

namespace StandIns;

public class PortalStandIn
{
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public Dictionary<string, RspOrderResponseFull> Orders { get; set; } = [];
    public List<RspCategoriesResponse> Categories { get; set; } = [];

    private readonly string _token = Guid.NewGuid().ToString("N");

    public static PortalStandIn Load(string seedFile)
        => JsonSerializer.Deserialize<PortalStandIn>(File.ReadAllText(seedFile), JsonSerializerOptions.Web)!;

    public void Map(WebApplication app)
    {
        var logger = app.Logger;
        var portal = app.MapGroup("/portal");
        portal.MapPost("auth/login", (Login login) =>
            login.Username == Username && login.Password == Password ? Results.Ok(new { token = _token }) : Results.Unauthorized());

        var api = portal.MapGroup("").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization == $"Bearer {_token}" ? await next(context) : Results.Unauthorized());
        api.MapGet("categories", () => Categories);
        api.MapGet("orders/{id}", (string id) => Apply(id, null, _ => { }));
        api.MapPut("orders/{id}", (string id, RspOrderResponseFull update) => Apply(id, "updated", order =>
        {
            order.Member = update.Member;
            order.Vehicle = update.Vehicle;
            order.RepairService = update.RepairService;
            order.OrderNumber = update.OrderNumber;
            order.TotalCost = update.TotalCost;
            order.RepairDiscount = update.RepairDiscount;
            order.RepairCost = update.RepairCost;
        }));
        api.MapPost("orders/{id}/arrived", (string id, Arrived arrived) =>
            Apply(id, $"set arrived ({arrived.Note})", order => order.Status.Status = "In Progress"));
        api.MapPost("orders/{id}/complete", (string id) => Apply(id, "completed", order => order.Status.Status = "Completed"));

        IResult Apply(string id, string? change, Action<RspOrderResponseFull> apply)
        {
            lock (Orders)
            {
                if (!Orders.TryGetValue(id, out var order))
                {
                    return Results.NotFound();
                }

                apply(order);
                if (change != null)
                {
                    logger.LogInformation("Portal order {OrderId} {Change}; status {Status}", id, change, order.Status.Status);
                }
                return Results.Ok(order);
            }
        }
    }

    private sealed record Login(string Username, string Password);

    private sealed record Arrived(string Note);
}
