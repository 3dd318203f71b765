/*
 * Holds one job run's customer, job name and start time; completion time, status and correlation
 * id are nullable.
 */
namespace ELVIREN.Scrapers.Domain.Jobs;

public class JobStatus
{
    public required string CustomerID { get; set; }
    public required string JobName { get; set; }
    public DateTime StartedOn { get; set; }
    public DateTime? CompletedOn { get; set; }
    public string? Status { get; set; }
    public string? CorrelationId { get; set; }
}
