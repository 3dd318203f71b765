// Stand-in for the Infisical server, which can't be had here: the universal-auth login and the
// raw secrets listing of its HTTP API, over the client, project and secrets of seed/infisical.json,
// served under /infisical/.
using System.Text.Json;

namespace StandIns;

public class InfisicalStandIn
{
    public string ClientId { get; set; } = "";
    public string ClientSecret { get; set; } = "";
    public string ProjectId { get; set; } = "";
    public string Environment { get; set; } = "";
    public Dictionary<string, string> Secrets { get; set; } = [];

    private readonly string _token = Guid.NewGuid().ToString("N");

    public static InfisicalStandIn Load(string seedFile)
        => JsonSerializer.Deserialize<InfisicalStandIn>(File.ReadAllText(seedFile), JsonSerializerOptions.Web)!;

    public void Map(WebApplication app)
    {
        app.MapPost("/infisical/api/v1/auth/universal-auth/login", (Login login) =>
            login.ClientId == ClientId && login.ClientSecret == ClientSecret ? Results.Ok(new { accessToken = _token }) : Results.Unauthorized());

        app.MapGet("/infisical/api/v3/secrets/raw", (HttpRequest request, string workspaceId, string environment) =>
        {
            if (request.Headers.Authorization != $"Bearer {_token}")
            {
                return Results.Unauthorized();
            }

            return workspaceId == ProjectId && environment == Environment
                ? Results.Ok(new { secrets = Secrets.Select(s => new { secretKey = s.Key, secretValue = s.Value }) })
                : Results.NotFound();
        });
    }

    private sealed record Login(string ClientId, string ClientSecret);
}
