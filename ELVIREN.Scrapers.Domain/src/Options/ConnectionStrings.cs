/*
 * Settings for the ConnectionStrings section; only the jobs connection string is required, and the
 * others default to empty.
 */
namespace ELVIREN.Scrapers.Domain.Options;

public class ConnectionStrings
{
    public const string SectionName = "ConnectionStrings";
    public required string JobsConnectionString { get; set; }
    public string AutoRepairSMSConnectionString { get; set; } = "";
    public string CSI03ConnectionString { get; set; } = "";
}
