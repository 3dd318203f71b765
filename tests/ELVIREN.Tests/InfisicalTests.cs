using Infisical.Sdk.Model;
using Microsoft.Extensions.Configuration;
using ELVIREN.Shared.Infrastructure.Infisical;
using ELVIREN.Shared.Infrastructure.Infisical.Configuration;
using StandIns;

namespace ELVIREN.Tests;

public class InfisicalTests : IAsyncLifetime
{
    private StandInHost _standIns = null!;

    public async Task InitializeAsync() => _standIns = await StandInServices.StartStandInsAsync();

    public async Task DisposeAsync() => await _standIns.DisposeAsync();

    /// <summary>
    /// Rsp:Password is seeded as "from-settings" so the first test can show that the loaded secret
    /// replaces a value set earlier.
    /// </summary>
    private ConfigurationManager Settings(string clientSecret)
    {
        var configuration = new ConfigurationManager();
        configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Infisical:URL"] = _standIns.App.Urls.First() + "/infisical",
            ["Infisical:ClientId"] = "standin-client",
            ["Infisical:ClientSecret"] = clientSecret,
            ["Infisical:ProjectId"] = "rsp-sync",
            ["Infisical:EnvironmentSlug"] = "DEV",
            ["Rsp:Password"] = "from-settings",
        });
        return configuration;
    }

    [Fact]
    public async Task AddInfisicalAsync_loads_the_secrets_over_earlier_settings()
    {
        var configuration = Settings("standin-secret");

        await configuration.AddInfisicalAsync();

        Assert.Equal("portal-pass", configuration["Rsp:Password"]);
        Assert.EndsWith("CSI.db", configuration.GetConnectionString("CSI"));
    }

    [Fact]
    public async Task AddInfisicalAsync_stops_on_a_refused_login_or_a_missing_client_id()
    {
        await Assert.ThrowsAsync<HttpRequestException>(() => Settings("wrong").AddInfisicalAsync());

        var configuration = Settings("standin-secret");
        configuration["Infisical:ClientId"] = null;
        await Assert.ThrowsAsync<NullReferenceException>(() => configuration.AddInfisicalAsync());
    }

    [Fact]
    public void NormalizeSecrets_nests_double_underscores_and_refuses_duplicates()
    {
        // "Rsp__BaseUrl" becomes the key "rsp:baseurl": the double underscore turns into a section
        // separator and the key is lowercased.
        var secrets = InfisicalConfigurationProvider.NormalizeSecrets([new Secret { SecretKey = "Rsp__BaseUrl", SecretValue = "a" }]);
        Assert.Equal("a", secrets["rsp:baseurl"]);

        // Both keys normalize to "rsp:password", so the duplicate raises ArgumentException instead
        // of one value silently winning.
        Assert.Throws<ArgumentException>(() => InfisicalConfigurationProvider.NormalizeSecrets(
            [new Secret { SecretKey = "Rsp__Password", SecretValue = "a" }, new Secret { SecretKey = "RSP:PASSWORD", SecretValue = "b" }]));
    }
}
