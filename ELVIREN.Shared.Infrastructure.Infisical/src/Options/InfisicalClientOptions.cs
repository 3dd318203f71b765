/*
 * Holds the Infisical connection settings read from the "Infisical" section. URL, EnvironmentSlug
 * and SecretPath have defaults; ClientId, ClientSecret and ProjectId do not.
 */
namespace ELVIREN.Shared.Infrastructure.Infisical.Options
{
    public class InfisicalClientOptions
    {
        public const string SectionName = "Infisical";

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string ProjectId { get; set; }

        public string URL { get; set; } = "https://app.infisical.com";

        public string EnvironmentSlug { get; set; } = "prod";

        public string SecretPath { get; set; } = "/";
    }
}
