/*
 * Adds an application-name filter to the shared paging and search criteria.
 */
namespace ELVIREN.Shared.Domain.ValueObjects
{
    public class AppSearchCriteria : SearchCriteria
    {
        public string AppName { get; set; }
    }
}
