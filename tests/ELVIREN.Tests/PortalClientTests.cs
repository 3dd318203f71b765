using System.Net.Sockets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ELVIREN.Clients.RepairShopPortal;
using ELVIREN.Clients.RepairShopPortal.Contracts;

namespace ELVIREN.Tests;

public class PortalClientTests(StandInServices standIns) : IClassFixture<StandInServices>
{
    private IRepairShopPortalClient Client(params (string Key, string Value)[] settings)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Rsp:BaseUrl"] = $"{standIns.Url}/portal/",
            ["Rsp:Username"] = "shop-sync",
            ["Rsp:Password"] = "portal-pass",
        }).AddInMemoryCollection(settings.Select(s => new KeyValuePair<string, string?>(s.Key, s.Value))).Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration);
        services.AddRspServices();
        return services.BuildServiceProvider().GetRequiredService<IRepairShopPortalClient>();
    }

    [Fact]
    public async Task Client_reads_updates_marks_arrived_and_completes_an_order()
    {
        var client = Client();

        var order = await client.GetOrderById("1002");
        Assert.Equal("Alan", order.Member.FirstName);

        order.OrderNumber = "RO-77";
        order.Status.Status = "Completed";
        // The update keeps "In Progress" although the local copy said "Completed"; status moves
        // only through SetArrived and CompleteOrder here.
        var updated = await client.UpdateOrder(order);
        Assert.Equal("RO-77", updated.OrderNumber);
        Assert.Equal("In Progress", updated.Status.Status);

        // Marking an order that is already in progress as arrived leaves it In Progress.
        await client.SetArrived("1002", "Record Find In SMS");
        Assert.Equal("In Progress", (await client.GetOrderById("1002")).Status.Status);
        Assert.Equal("Completed", (await client.CompleteOrder(updated)).Status.Status);
        Assert.Equal("Completed", standIns.Host.Portal.Orders["1002"].Status.Status);

        var brakes = (await client.GetCategories()).Single(c => c.Label == "Brakes");
        Assert.Equal("Pads (PAD)", Assert.Single(brakes.Children).DisplayName);
    }

    [Fact]
    public async Task Client_throws_when_the_portal_refuses_the_call()
    {
        await Assert.ThrowsAsync<HttpRequestException>(() => Client(("Rsp:Password", "wrong")).GetOrderById("1001"));
        // An unknown order id also surfaces as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => Client().GetOrderById("9999"));
    }

    [Fact]
    public async Task Client_goes_through_the_proxy_when_it_is_enabled()
    {
        // Takes a free port and stops the listener, so nothing accepts connections there; an
        // enabled proxy at that address must fail.
        var closed = new TcpListener(System.Net.IPAddress.Loopback, 0);
        closed.Start();
        var port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();

        var client = Client(("Proxy:Enable", "true"), ("Proxy:Server", $"http://127.0.0.1:{port}"), ("Proxy:Username", "u"), ("Proxy:Password", "p"));

        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetOrderById("1001"));
        // With the proxy disabled, the same server setting is ignored and the call reaches the
        // portal directly.
        Assert.Equal("1001", (await Client(("Proxy:Enable", "false"), ("Proxy:Server", $"http://127.0.0.1:{port}")).GetOrderById("1001")).OrderID);
    }
}
