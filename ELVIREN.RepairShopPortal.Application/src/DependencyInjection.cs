/*
 * Registers the portal's application services on top of those added by AddRspServices, mixing
 * per-scope lifetimes with app-wide singletons.
 */
using Microsoft.Extensions.DependencyInjection;
using ELVIREN.Clients.RepairShopPortal;

namespace ELVIREN.RepairShopPortal.Application
{
    public static class DependencyInjection
    {
        public static void AddApplicationServices(this IServiceCollection services)
        {
            services.AddRspServices();
            services.AddScoped<Models.CachedData>();
            services.AddScoped<Services.RspSyncService>();
            services.AddScoped<Models.OrderMatchEngine>();
            services.AddSingleton<Services.LogService>();
            services.AddSingleton<Services.MembershipService>();
            services.AddSingleton<Services.RspAccountService>();
            services.AddSingleton<Services.RspDataService>();
            services.AddSingleton<Services.RspFieldsService>();
            // The factory runs the field-mapping query once, on first resolution, and every
            // consumer of RspFieldMappingResponse[] then shares that one array.
            services.AddSingleton(sp => sp.GetRequiredService<Services.RspFieldsService>().GetFieldMappings());
        }
    }
}
