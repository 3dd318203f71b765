namespace ELVIREN.RepairShopPortal.Application.Models
{
    /// <summary>
    /// A shop-system customer whose membership number is looked up and stored in dbo.MemNums.
    /// </summary>
    public class GetMembershipRequest
    {
        public string? MemberFirstname { get; set; }
        public string? MemberLastname { get; set; }
        public string? Address1 { get; set; }
        public string? Address2 { get; set; }
        public string? City { get; set; }
        public string? ST { get; set; }
        public string? Cust_Zip { get; set; }
        public string? Phone1 { get; set; }
        public string? Phone2 { get; set; }
        public string? Phone3 { get; set; }
        public string? EmailAddress { get; set; }
    }
}
