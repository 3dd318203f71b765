namespace ELVIREN.RepairShopPortal.Domain.Options;

/// <summary>
/// Named connection strings used to resolve database endpoints.
/// This class is bound from the "ConnectionStrings" configuration section.
/// </summary>
public class ConnectionStrings
{
    /// <summary>
    /// Name of the configuration section that contains database connection strings.
    /// </summary>
    public const string SectionName = "ConnectionStrings";

    /// <summary>
    /// Connection string key for the Accounts database.
    /// </summary>
    public required string Accounts { get; set; }

    /// <summary>
    /// Connection string key for the AutoRepairSMS database.
    /// </summary>
    public required string AutoRepairSMS { get; set; }

    /// <summary>
    /// Connection string key for the CSI database.
    /// </summary>
    public required string CSI { get; set; }
}
