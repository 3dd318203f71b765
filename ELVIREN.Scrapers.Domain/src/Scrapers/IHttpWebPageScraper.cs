/*
 * Extends the page scraper contract with an HTML fetch that also takes a header dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ELVIREN.Scrapers.Domain.Scrapers;

public interface IHttpWebPageScraper : IWebPageScraper
{
    Task<string> GetHTML(string url, IDictionary<string, string> defaultHeaders);
    Task<string> Post(string url, string content);
}
