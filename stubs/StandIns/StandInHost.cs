// Runs the worker on this machine: serves the portal, membership API, Infisical and Seq stand-ins
// on 127.0.0.1, makes one SQLite file per connection-string key fresh from seed/<key>.sql, then runs
// the worker's own entry point pointed at them, with SqlServerStandIn registered under the keys.
using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.Hosting;
using ELVIREN.Shared.Application.Repositories;

namespace StandIns;

public sealed class StandInHost : IAsyncDisposable
{
    public static readonly string[] Keys = ["Accounts", "AutoRepairSMS", "CSI"];

    public required WebApplication App { get; init; }
    public required PortalStandIn Portal { get; init; }
    public required InfisicalStandIn Infisical { get; init; }
    public required string DataDir { get; init; }

    /// <summary>
    /// Settings: StandIns:Url (default http://127.0.0.1:5080) and StandIns:DataDir (default data/
    /// beside the program).
    /// </summary>
    public static async Task<StandInHost> StartAsync(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["StandIns:Url"] ?? "http://127.0.0.1:5080");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var seed = Path.Combine(AppContext.BaseDirectory, "seed");
        var portal = PortalStandIn.Load(Path.Combine(seed, "portal.json"));
        var infisical = InfisicalStandIn.Load(Path.Combine(seed, "infisical.json"));
        portal.Map(app);
        infisical.Map(app);
        MembershipApiStandIn.Load(Path.Combine(seed, "members.json")).Map(app);
        SeqStandIn.Map(app);

        var dataDir = builder.Configuration["StandIns:DataDir"] ?? Path.Combine(AppContext.BaseDirectory, "data");
        foreach (var key in Keys)
        {
            var file = Path.Combine(dataDir, key + ".db");
            SqlServerStandIn.Create(file, File.ReadAllText(Path.Combine(seed, key + ".sql")));
            infisical.Secrets[$"ConnectionStrings__{key}"] = $"Data Source={file}";
        }

        await app.StartAsync();
        return new StandInHost { App = app, Portal = portal, Infisical = infisical, DataDir = dataDir };
    }

    /// <summary>
    /// Runs the worker's entry point with the settings that point it at the stand-ins, then the
    /// given arguments, which win.
    /// </summary>
    public void RunWorker(params string[] args)
    {
        var url = App.Urls.First().TrimEnd('/');
        string[] settings =
        [
            $"--Infisical:URL={url}/infisical/",
            $"--Infisical:ClientId={Infisical.ClientId}",
            $"--Infisical:ClientSecret={Infisical.ClientSecret}",
            $"--Infisical:ProjectId={Infisical.ProjectId}",
            $"--Infisical:EnvironmentSlug={Infisical.Environment}",
            $"--Rsp:BaseUrl={url}/portal/",
            $"--MembershipApi:BaseUrl={url}/membership-api/",
            $"--Seq:ServerUrl={url}/seq/",
        ];
        using var hook = DiagnosticListener.AllListeners.Subscribe(new HostBuildingObserver());
        Assembly.Load("ELVIREN.RepairShopPortal.Worker").EntryPoint!
            .Invoke(null, BindingFlags.DoNotWrapExceptions, null, [settings.Concat(args).ToArray()], null);
    }

    public async ValueTask DisposeAsync() => await App.DisposeAsync();

    /// <summary>
    /// When the worker builds its host, registers SqlServerStandIn under each key with the
    /// connection string the worker's configuration holds.
    /// </summary>
    private sealed class HostBuildingObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "Microsoft.Extensions.Hosting")
            {
                listener.Subscribe(this);
            }
        }

        public void OnNext(KeyValuePair<string, object?> value)
        {
            if (value is { Key: "HostBuilding", Value: IHostBuilder builder })
            {
                builder.ConfigureServices((context, services) =>
                {
                    foreach (var key in Keys)
                    {
                        services.AddKeyedSingleton<IRepository>(key, new SqlServerStandIn(context.Configuration.GetConnectionString(key)!));
                    }
                });
            }
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }
}
