/*
 * Proxy settings: a server list, a single server with its credentials, and an enable switch that
 * defaults to off.
 */
namespace ELVIREN.Scrapers.Domain.Options;

public class ProxyOptions
{
    public const string SectionName = "Proxy";
    public string[] Servers { get; set; } = [];
    public required string Server { get; set; }
    public required string Username { get; set; }
    public required string Password { get; set; }
    public bool Enable { get; set; } = false;
}
