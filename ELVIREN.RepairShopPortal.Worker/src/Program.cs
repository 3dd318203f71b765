using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ELVIREN.RepairShopPortal.Application;
using ELVIREN.RepairShopPortal.Application.Services;
using ELVIREN.Shared.Infrastructure;
using ELVIREN.Shared.Infrastructure.Infisical;

// Runs one portal sync pass and exits. Settings: appsettings.json, environment, command line,
// then the Infisical secrets (connection strings, the portal password).
var builder = Host.CreateApplicationBuilder(args);
await builder.Configuration.AddInfisicalAsync();
builder.SetupLogging();
builder.Services.AddSqlRepository("Accounts");
builder.Services.AddSqlRepository("AutoRepairSMS");
builder.Services.AddSqlRepository("CSI");
builder.Services.AddApplicationServices();
builder.Services.AddHttpClient<IMembershipApiClient, MembershipApiClient>(
    http => http.BaseAddress = new Uri(builder.Configuration["MembershipApi:BaseUrl"]!));

using var host = builder.Build();
using var scope = host.Services.CreateScope();
await scope.ServiceProvider.GetRequiredService<RspSyncService>().Sync();
