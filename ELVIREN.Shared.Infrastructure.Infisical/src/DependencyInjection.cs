/*
 * Registers Infisical as a configuration source. The parameterless AddInfisicalAsync reads its
 * settings from the "Infisical" section already in the builder, so the sources holding that
 * section must be added first. The overload then builds an SDK client for the host URL and logs in
 * with universal auth. Only after that does it add the source, so secrets are loaded through a
 * logged-in client.
 */
using System;
using System.Threading.Tasks;
using Infisical.Sdk;
using Infisical.Sdk.Model;
using Microsoft.Extensions.Configuration;
using ELVIREN.Shared.Infrastructure.Infisical.Configuration;
using ELVIREN.Shared.Infrastructure.Infisical.Options;

namespace ELVIREN.Shared.Infrastructure.Infisical
{
    public static class DependencyInjection
    {
        public static async Task<IConfigurationBuilder> AddInfisicalAsync(this IConfigurationManager builder)
        {
            var options = GetOptionsValue(builder);
            return await builder.AddInfisicalAsync(options);
        }

        /// <summary>
        /// URL, EnvironmentSlug and SecretPath fall back to defaults. A missing ClientId,
        /// ClientSecret or ProjectId throws NullReferenceException naming the key; for example, an
        /// absent Infisical:ProjectId stops startup here.
        /// </summary>
        internal static InfisicalClientOptions GetOptionsValue(IConfigurationManager builder)
        {
            var infisical = builder.GetSection(InfisicalClientOptions.SectionName);
            return new InfisicalClientOptions
            {
                URL             = infisical.GetSection("URL").Value ?? "https://app.infisical.com",
                ClientId        = infisical.GetSection("ClientId").Value ?? throw new NullReferenceException("Infisical:ClientId should not be null"),
                ClientSecret    = infisical.GetSection("ClientSecret").Value ?? throw new NullReferenceException("Infisical:ClientSecret should not be null"),
                ProjectId       = infisical.GetSection("ProjectId").Value ?? throw new NullReferenceException("Infisical:ProjectId should not be null"),
                EnvironmentSlug = infisical.GetSection("EnvironmentSlug").Value ?? "prod",
                SecretPath      = infisical.GetSection("SecretPath").Value ?? "/",
            };
        }
        /// <summary>
        /// Takes ready-made options, so callers can bypass the section lookup.
        /// </summary>
        public async static Task<IConfigurationBuilder> AddInfisicalAsync(this IConfigurationManager builder, InfisicalClientOptions options)
        {
            
            var settings = new InfisicalSdkSettingsBuilder()
                .WithHostUri(options.URL)
                .Build();

            var client = new InfisicalClient(settings);
            await client.Auth().UniversalAuth().LoginAsync(options.ClientId, options.ClientSecret);
            
            return builder.Add(new InfisicalConfigurationSource(client, options));
        }
    }
}
