/*
 * Declares job-run bookkeeping keyed by job name and customer id: start a run, update its status,
 * read the current run, and track an all-data-sent flag.
 */
namespace ELVIREN.Scrapers.Domain.Jobs;

public interface IJobsRepository
{
    int StartJobRun(string jobName, string customerId, Guid? correlationId = null);
    int UpdateStatus(string jobName, string customerId, string status, Guid? correlationId = null);
    JobStatus GetCurrentRun(string jobName, string customerId);
    bool IsSendAllData(string jobName, string customerId);
    bool SetAllDataSendCompleted(string jobName, string customerId);
}
