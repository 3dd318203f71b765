/*
 * Exception carrying a RetryAfter interval that can be set only during object initialization.
 */
namespace ELVIREN.Scrapers.Domain.Exceptions;

public class RetryException : Exception
{
    public TimeSpan RetryAfter { get; init; }
}
