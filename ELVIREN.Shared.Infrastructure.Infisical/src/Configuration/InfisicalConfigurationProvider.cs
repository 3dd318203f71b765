/*
 * Pulls secrets from Infisical into .NET configuration. InfisicalConfigurationSource passes its
 * client and options to a new InfisicalConfigurationProvider. The provider's Load lists the
 * secrets under the configured path and environment, then turns their keys into configuration
 * paths. Source and provider share one client instance, so it must already be logged in when Load
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infisical.Sdk;
using Infisical.Sdk.Model;
using Microsoft.Extensions.Configuration;
using ELVIREN.Shared.Infrastructure.Infisical.Options;

namespace ELVIREN.Shared.Infrastructure.Infisical.Configuration
{
    internal class InfisicalConfigurationProvider : ConfigurationProvider
    {
        private readonly InfisicalClient _client;
        private readonly InfisicalClientOptions _options;

        public InfisicalConfigurationProvider(InfisicalClient client,InfisicalClientOptions options)
        {
            _client = client;
            _options = options;
        }

        public override void Load()
        {
            // Load is synchronous, so it blocks on the async call. Recursive also pulls secrets
            // from folders below SecretPath, and the slug is lowercased, so "Prod" queries "prod".
            var secrets = _client.Secrets().ListAsync(new ListSecretsOptions
            {
                ProjectId = _options.ProjectId,
                EnvironmentSlug = _options.EnvironmentSlug.ToLowerInvariant(),
                SecretPath = _options.SecretPath,
                Recursive = true,
                ExpandSecretReferences = true
            }).GetAwaiter().GetResult(); // sync load

            Data = NormalizeSecrets(secrets);
        }

        /// <summary>
        /// Maps "Database__Host" to "Database:Host" so secrets bind to nested sections. Lookups
        /// ignore case, so two secrets whose converted keys differ only in case make ToDictionary
        /// throw ArgumentException.
        /// </summary>
        internal static IDictionary<string, string> NormalizeSecrets(IEnumerable<Secret> secrets)
        {
            return secrets.ToDictionary(
                s => s.SecretKey.Replace("__", ConfigurationPath.KeyDelimiter),
                s => s.SecretValue,
                StringComparer.OrdinalIgnoreCase);
        }

    }

    internal class InfisicalConfigurationSource : IConfigurationSource
    {
        private readonly InfisicalClient _client;
        private readonly InfisicalClientOptions _options;

        public InfisicalConfigurationSource(InfisicalClient client,InfisicalClientOptions options)
        {
            _client = client;
            _options = options;
        }

        public IConfigurationProvider Build(IConfigurationBuilder builder)
            => new InfisicalConfigurationProvider(_client, _options);
    }
}
