/*
 * Declares fetching a page's HTML and posting a payload, both asynchronously.
 */
namespace ELVIREN.Scrapers.Domain.Scrapers;

public interface IWebPageScraper
{
    Task<string> GetHTML(string url);
    Task<string> Post(string url, string payload);
}
