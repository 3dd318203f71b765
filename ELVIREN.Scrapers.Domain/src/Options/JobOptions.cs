namespace ELVIREN.Scrapers.Domain.Options;

public class JobOptions
{
    /// <summary>
    /// Name of the configuration section; Name has no default and must be set.
    /// </summary>
    public const string SectionName = "Job";
    public required string Name { get; set; }
    public string I_CST { get; set; } = ""; // Interval Crontab Syntax
    public string E_CST { get; set; } = ""; // Execution Crontab Syntax
    public int Size { get; set; } = -1; // Size of data to scrape
    public int LookbackDays { get; set; } = -1; // Number of days to look back in time (-1 indicates no limit)
}
