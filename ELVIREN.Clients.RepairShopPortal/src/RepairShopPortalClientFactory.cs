/*
 * Assembles the portal client by hand. The AuthHandler taken from the container gets a new
 * HttpClientHandler as its inner handler, with proxy settings from ProxyOptions. The HttpClient's
 * base address is the same BaseUrl the handler logs in against.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ELVIREN.Clients.RepairShopPortal.Auth;
using ELVIREN.Clients.RepairShopPortal.Contracts;
using ELVIREN.Clients.RepairShopPortal.Options;
using ELVIREN.Scrapers.Domain.Options;

namespace ELVIREN.Clients.RepairShopPortal;

public static class RepairShopPortalClientFactory
{
    /// <summary>
    /// A client for "Rsp:BaseUrl" through the registered <see cref="AuthHandler"/>, going through
    /// the "Proxy" server when the proxy is enabled.
    /// </summary>
    public static IRepairShopPortalClient CreateClient(IServiceProvider sp)
    {
        var portal = sp.GetRequiredService<IOptions<RepairShopPortalClientOptions>>().Value;
        var proxy = sp.GetRequiredService<IOptions<ProxyOptions>>().Value;
        var handler = sp.GetRequiredService<AuthHandler>();
        // DelegatingHandler refuses a new InnerHandler once it has started sending, so the
        // AuthHandler resolved here must not be one already used by another client.
        handler.InnerHandler = new HttpClientHandler
        {
            UseProxy = proxy.Enable,
            Proxy = proxy.Enable ? new WebProxy(proxy.Server) { Credentials = new NetworkCredential(proxy.Username, proxy.Password) } : null
        };
        return new RepairShopPortalClient(new HttpClient(handler) { BaseAddress = new Uri(portal.BaseUrl) });
    }
}
