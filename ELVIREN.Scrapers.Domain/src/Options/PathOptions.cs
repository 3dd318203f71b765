/*
 * Settings for the Paths section; the data path defaults to /data.
 */
namespace ELVIREN.Scrapers.Domain.Options;

public class PathOptions
{
    public const string SectionName = "Paths";
    public string Data { get; set; } = "/data";
}
