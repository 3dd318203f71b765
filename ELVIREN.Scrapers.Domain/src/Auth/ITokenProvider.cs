/*
 * Declares getting an access token asynchronously and forcing a token refresh.
 */
namespace ELVIREN.Scrapers.Domain.Auth;

public interface ITokenProvider
{
    ValueTask<string> GetAccessTokenAsync();
    Task RefreshTokenAsync();
}
