/*
 * One mapping under a field name that pairs a Source value with a Target value, plus an ID and a
 * flag.
 */
namespace ELVIREN.RepairShopPortal.Application.Models
{
    public class RspFieldMappingResponse
    {
        public int ID { get; set; }
        public string Field { get; set; } = null!;
        public string Source { get; set; } = null!;
        public string Target { get; set; } = null!;
        public bool IsEnabled { get; set; }
    }
}
