/*
 * Web automation settings with a Headless flag that defaults to true.
 */
namespace ELVIREN.Scrapers.Domain.Options;

public class WebAutomationOptions
{
    public const string SectionName = "WebAutomation";
    public bool Headless { get; set; } = true;
}
