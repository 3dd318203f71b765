/*
 * Holds one in-progress portal order as flat text fields. Each field defaults to an empty string
 * rather than null, so readers get empty text for anything unset. Dates, odometer and money values
 * are strings too, so any formatting must happen before they are assigned.
 */
namespace ELVIREN.RepairShopPortal.Application.Models
{
    /// <summary>
    /// A portal order still in progress, flattened to text for the shop-system tables.
    /// </summary>
    public class InProgressOrders
    {
        public string Date { get; set; } = "";
        public string MemberNumber { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Email { get; set; } = "";
        public string Year { get; set; } = "";
        public string Make { get; set; } = "";
        public string Model { get; set; } = "";
        public string Vin { get; set; } = "";
        public string Odometer { get; set; } = "";
        public string Color { get; set; } = "";
        public string Trim { get; set; } = "";
        public string RoNumber { get; set; } = "";
        public string ServiceCategory { get; set; } = "";
        public string ServiceSubCategory { get; set; } = "";
        public string InvoiceTotal { get; set; } = "";
        public string DORDAVIOMemberDiscount { get; set; } = "";
        /// <summary>
        /// Nothing in this class ties Total to InvoiceTotal or DORDAVIOMemberDiscount; keeping them
        /// consistent is left to whoever fills the object.
        /// </summary>
        public string Total { get; set; } = "";
        public string BigId { get; set; } = "";
        public string UserId { get; set; } = "";
        public string Status { get; set; } = "";
        public string Type { get; set; } = "";
    }
}
