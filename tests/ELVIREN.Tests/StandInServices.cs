using System.Data;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ELVIREN.RepairShopPortal.Application;
using ELVIREN.RepairShopPortal.Application.Services;
using ELVIREN.Shared.Application.Repositories;
using StandIns;

// The stand-in hosts and the worker each build a host, and the worker's start hooks every host
// built while it runs, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELVIREN.Tests;

/// <summary>
/// The stand-ins on a free loopback port with fresh SQLite files, and the application's services
/// joined over them as the worker joins them.
/// </summary>
public sealed class StandInServices : IAsyncLifetime
{
    public StandInHost Host { get; private set; } = null!;
    public ServiceProvider Services { get; private set; } = null!;
    public string Url => Host.App.Urls.First().TrimEnd('/');

    public async Task InitializeAsync()
    {
        Host = await StartStandInsAsync();
        var settings = new Dictionary<string, string?>
        {
            ["Rsp:BaseUrl"] = $"{Url}/portal/",
            ["Rsp:Username"] = "shop-sync",
            ["Rsp:Password"] = "portal-pass",
        };
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
        foreach (var key in StandInHost.Keys)
        {
            services.AddKeyedSingleton<IRepository>(key, Repository(key));
        }
        services.AddApplicationServices();
        services.AddHttpClient<IMembershipApiClient, MembershipApiClient>(http => http.BaseAddress = new Uri($"{Url}/membership-api/"));
        Services = services.BuildServiceProvider();
    }

    public static Task<StandInHost> StartStandInsAsync(params string[] args)
        => StandInHost.StartAsync(["--StandIns:Url=http://127.0.0.1:0", $"--StandIns:DataDir={Directory.CreateTempSubdirectory().FullName}", .. args]);

    public SqlServerStandIn Repository(string key) => new($"Data Source={Path.Combine(Host.DataDir, key + ".db")}");

    public T Get<T>() where T : notnull => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    public async Task<DataRow[]> Rows(string key, string sql)
        => (await Repository(key).GetDataTableUsingSPAsync(sql, [])).Rows.Cast<DataRow>().ToArray();

    public async Task DisposeAsync()
    {
        await Services.DisposeAsync();
        await Host.DisposeAsync();
    }
}
