/*
 * Holds the paging, sorting, free-text and status filters for a search request.
 */
namespace ELVIREN.Shared.Domain.ValueObjects
{
    public class SearchCriteria
    {
        public int PageSize { get; set; }

        public int Offset { get; set; }

        public string SortColumn { get; set; }

        /// <summary>
        /// Sorting is ascending unless the caller sets another order.
        /// </summary>
        public string SortOrder { get; set; } = "ASC";

        public string SearchText { get; set; }

        public string Status { get; set; }
    }
}
