/*
 * Declares get and post calls whose response text a caller-supplied parser turns into T.
 */
using ELVIREN.Scrapers.Domain.Scrapers;

namespace ELVIREN.Scrapers.Domain.Cache;

public interface ICachedWebPageScraper 
{
    Task<T> ScrapeURL<T>(string url, Func<string, T> ParseHTML);
    Task<T> Post<T>(string url, string payload, Func<string, T> ParseJSON);
}
