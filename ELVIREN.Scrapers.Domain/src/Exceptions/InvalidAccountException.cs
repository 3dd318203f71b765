/*
 * Exception for an invalid account; the parameterless constructor supplies a default message.
 */
namespace ELVIREN.Scrapers.Domain.Exceptions;

public class InvalidAccountException : Exception
{
    public InvalidAccountException(string message) : base(message)
    {
    }

    public InvalidAccountException() : this("Account is not valid")
    {
    }
}
