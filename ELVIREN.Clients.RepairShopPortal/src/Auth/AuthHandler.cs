/*
 * Adds a bearer token to each outgoing request. The token is fetched on the first request by
 * posting the configured username and password to auth/login through the same inner handler. It is
 * then kept in this handler instance and reused; in the code shown, only the ??= below ever
 * assigns it.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Options;
using ELVIREN.Clients.RepairShopPortal.Options;

namespace ELVIREN.Clients.RepairShopPortal.Auth;

/// <summary>
/// Logs in to the portal once with the "Rsp" username and password, then sends the token as a
/// bearer token on every request.
/// </summary>
public class AuthHandler(IOptions<RepairShopPortalClientOptions> options) : DelegatingHandler
{
    private string? _token;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // If the login throws, _token stays null, so the next request tries to log in again.
        _token ??= await LogIn(cancellationToken);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        return await base.SendAsync(request, cancellationToken);
    }

    private async Task<string> LogIn(CancellationToken cancellationToken)
    {
        var settings = options.Value;
        using var login = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(settings.BaseUrl), "auth/login"))
        {
            Content = JsonContent.Create(new { username = settings.Username, password = settings.Password })
        };
        // base.SendAsync hands the login straight to the inner handler, so it carries no
        // Authorization header and does not re-enter SendAsync.
        using var response = await base.SendAsync(login, cancellationToken);
        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadFromJsonAsync<LoginResponse>(cancellationToken);
        return body!.Token;
    }

    private sealed record LoginResponse(string Token);
}
