/*
 * Exception that carries a status string given at construction.
 */
namespace ELVIREN.Scrapers.Domain.Exceptions;

public class JobException(string status) : Exception()
{
    public string Status => status;
}
