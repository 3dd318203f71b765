/*
 * Declares the two values an account exposes: app name and customer id.
 */
namespace ELVIREN.Scrapers.Domain.Abstractions;

public interface IAccount
{
    string AppName { get; }
    string CustomerId { get; }
}
