/*
 * Holds one account or specialist record as a mutable object with public getters and setters and
 * no behaviour, so any validation or derived values belong to the code that fills or reads it.
 */
namespace ELVIREN.RepairShopPortal.Domain.ValueObjects;

/// <summary>
/// Represents an RSP account/specialist record.
/// </summary>
public class RspAccount
{
    public string ClubCode { get; set; }
    /// <summary>
    /// BigId starts as an empty string rather than null, so a new record reads empty until
    /// assigned, though it can still be set to null.
    /// </summary>
    public string? BigId { get; set; } = "";
    public string? Specialist { get; set; }
    public string? FacilityName { get; set; }
    public string? FacilityState { get; set; }
    public string? SmsDms { get; set; }
    public DateTime? FirstConnected { get; set; }
    public string? RspIntegrationStatus { get; set; }
    public string? IntegrationMode { get; set; }
    public int? InsertedWalkIns { get; set; }
    public string? CompletedApp { get; set; }
    public string? Version { get; set; }
    public string? HrsLastCheckIn { get; set; }
    public DateTime? SmsDmsRecentRoDate { get; set; }
    public DateTime? AppRecentUpdate { get; set; }
    public string? PortalUserName { get; set; }
    public string? PortalPassword { get; set; }
    public bool? AutoRunRspSync { get; set; }
    public int? RspUpdateInterval { get; set; }
    public string? IntervalType { get; set; }
    public string? AutomatePriorityReady { get; set; }
    /// <summary>
    /// Each weekday is held as free text; the class imposes no format on these values.
    /// </summary>
    public string? Monday { get; set; }
    public string? Tuesday { get; set; }
    public string? Wednesday { get; set; }
    public string? Thursday { get; set; }
    public string? Friday { get; set; }
    public string? Saturday { get; set; }
    public string? Sunday { get; set; }
    public int? SpecialistId { get; set; }
    public int? Sensitivity { get; set; }
    public int? ID { get; set; }
    /// <summary>
    /// LastSync and the flags and counts below are non-nullable, so an unset record reads
    /// DateTime.MinValue, false or zero instead of null.
    /// </summary>
    public DateTime LastSync { get; set; }
    public bool IsPortalUpdate { get; set; }
    public bool AutoMatchRecord { get; set; }
    public bool AutoAcknowledge { get; set; }
    public bool MarkNotArrived { get; set; }
    public int ReferredDays { get; set; }
    public int InboundDays { get; set; }
    public int AutoUpdateAfterRODateInProgress { get; set; }
    public int AutoUpdateAfterRODateInbound { get; set; }
    public int AutoUpdateAfterRODateReferred { get; set; }
}
