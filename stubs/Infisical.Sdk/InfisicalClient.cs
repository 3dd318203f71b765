// Replacement for the Infisical.Sdk package, which no registry here serves: only the members that
// the project calls, doing the universal-auth login and the secrets listing over Infisical's HTTP API.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Infisical.Sdk.Model;

namespace Infisical.Sdk
{
    public class InfisicalClient(InfisicalSdkSettings settings)
    {
        private readonly HttpClient _http = new() { BaseAddress = new Uri(settings.HostUri.TrimEnd('/') + "/") };

        public AuthClient Auth() => new(_http);

        public SecretsClient Secrets() => new(_http);
    }

    public class AuthClient(HttpClient http)
    {
        public UniversalAuthClient UniversalAuth() => new(http);
    }

    public class UniversalAuthClient(HttpClient http)
    {
        /// <summary>
        /// Signs in and sends the access token on every later call of the client.
        /// </summary>
        public async Task LoginAsync(string clientId, string clientSecret)
        {
            using var response = await http.PostAsJsonAsync("api/v1/auth/universal-auth/login", new { clientId, clientSecret });
            response.EnsureSuccessStatusCode();
            var login = await response.Content.ReadFromJsonAsync<LoginResponse>();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login!.AccessToken);
        }

        private sealed record LoginResponse(string AccessToken);
    }

    public class SecretsClient(HttpClient http)
    {
        public async Task<Secret[]> ListAsync(ListSecretsOptions options)
        {
            var query = $"api/v3/secrets/raw?workspaceId={Uri.EscapeDataString(options.ProjectId)}" +
                        $"&environment={Uri.EscapeDataString(options.EnvironmentSlug)}" +
                        $"&secretPath={Uri.EscapeDataString(options.SecretPath)}" +
                        $"&recursive={options.Recursive.ToString().ToLowerInvariant()}" +
                        $"&expandSecretReferences={options.ExpandSecretReferences.ToString().ToLowerInvariant()}";
            var response = await http.GetFromJsonAsync<ListSecretsResponse>(query);
            return response!.Secrets;
        }

        private sealed record ListSecretsResponse(Secret[] Secrets);
    }
}

namespace Infisical.Sdk.Model
{
    public class InfisicalSdkSettings(string hostUri)
    {
        public string HostUri { get; } = hostUri;
    }

    public class InfisicalSdkSettingsBuilder
    {
        private string _hostUri = "";

        public InfisicalSdkSettingsBuilder WithHostUri(string hostUri)
        {
            _hostUri = hostUri;
            return this;
        }

        public InfisicalSdkSettings Build() => new(_hostUri);
    }

    public class ListSecretsOptions
    {
        public string ProjectId { get; set; } = "";
        public string EnvironmentSlug { get; set; } = "";
        public string SecretPath { get; set; } = "/";
        public bool Recursive { get; set; }
        public bool ExpandSecretReferences { get; set; }
    }

    public class Secret
    {
        public string SecretKey { get; set; } = "";
        public string SecretValue { get; set; } = "";
    }
}
