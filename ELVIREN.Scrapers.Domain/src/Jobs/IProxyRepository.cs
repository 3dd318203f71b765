/*
 * Declares fetching proxy settings and blocking a proxy by its URL.
 */
using ELVIREN.Scrapers.Domain.Options;

namespace ELVIREN.Scrapers.Domain.Jobs;

public interface IProxyRepository
{
    void BlockProxy(string url);
    ProxyOptions GetProxy();
}
