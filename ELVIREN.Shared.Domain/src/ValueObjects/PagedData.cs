/*
 * Returns one page of results together with the page size and offset used and the total matching
 * record count.
 */
namespace ELVIREN.Shared.Domain.ValueObjects
{
    public class PagedData<T>
    {
        public T[] Data { get; set; }

        public int PageSize { get; set; }

        public int Offset { get; set; }

        public int TotalRecords { get; set; }

        /// <summary>
        /// Stores its arguments as given, without checking them; the array reference is kept, not
        /// copied.
        /// </summary>
        public PagedData(T[] data, int pageSize, int offset, int totalRecords)
        {
            Data = data;
            PageSize = pageSize;
            Offset = offset;
            TotalRecords = totalRecords;
        }
    }
}
