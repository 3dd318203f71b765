/*
 * Base account data: display name, time zone, and an optional status with start and completion
 * times.
 */
namespace ELVIREN.Scrapers.Domain.ValueObjects;

public class AccountBase
{
    public string? AccountFullName { get; set; }
    public string? TimeZone { get; set; }

    public string? Status { get; set; }
    public DateTime? StartedOn { get; set; }
    public DateTime? CompletedOn { get; set; }
}
