/*
 * Registers the portal client and its dependencies with dependency injection. AddRspServices runs
 * AddRspClientDependency first, then adds the client itself.
 */
using ELVIREN.Clients.RepairShopPortal.Auth;
using ELVIREN.Clients.RepairShopPortal.Contracts;
using Microsoft.Extensions.DependencyInjection;
using ELVIREN.Clients.RepairShopPortal.Options;
using ELVIREN.Scrapers.Domain.Options;

namespace ELVIREN.Clients.RepairShopPortal
{
    public static class ServiceCollectionExtensions
    {
        public static void AddRspServices(this IServiceCollection services)
        {
            AddRspClientDependency(services);
            // Every resolution calls the factory with the service provider, so each consumer gets
            // a new client.
            services.AddTransient<IRepairShopPortalClient>(RepairShopPortalClientFactory.CreateClient);
        }

        public static void AddRspClientDependency(this IServiceCollection services)
        {
            services.AddOptions<ProxyOptions>().BindConfiguration(ProxyOptions.SectionName);
            // Client options bind from the "Rsp" configuration section, while proxy options use
            // ProxyOptions.SectionName.
            services.AddOptions<RepairShopPortalClientOptions>().BindConfiguration("Rsp");

            services.AddTransient<AuthHandler>();
        }
    }
}
