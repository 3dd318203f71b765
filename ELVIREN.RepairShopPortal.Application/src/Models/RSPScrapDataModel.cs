/*
 * Holds one order as a flat set of text fields covering member, vehicle, repair-order, service,
 * amount and status details. Every property starts as an empty string, so an unset field reads as
 * empty rather than null.
 */
namespace ELVIREN.RepairShopPortal.Application.Models
{
    public class RSPScrapDataModel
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
        /// <summary>
        /// Marked required, so every object initializer must set BigId explicitly. The empty
        /// default never survives construction through an initializer.
        /// </summary>
        public required string BigId { get; set; } = "";
        public string Trim { get; set; } = "";
        public string RoNumber { get; set; } = "";
        public string ServiceCategory { get; set; } = "";
        public string ServicesubCategory { get; set; } = "";
        public string InvoiceTotal { get; set; } = "";
        public string DORDAVIOMemberDiscount { get; set; } = "";
        public string Total { get; set; } = "";
        public string UserId { get; set; } = "";
        public string Status { get; set; } = "";
        public string Type { get; set; } = "";
        public string MemberId { get; set; } = "";
    }
}
