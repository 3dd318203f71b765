/*
 * Looks up membership numbers for members returned by the scrape procedure and stores each result.
 * SyncMembershipNumber fetches the batch from RspDataService using the machine's MacId and Ip. It
 * then calls GetMembership for each member, which queries the external API, and inserts the
 * outcomes row by row. Lookups that cannot run or that find nothing store the literal "INVALID".
 */
using System.Text;
using Microsoft.Extensions.Logging;
using ELVIREN.RepairShopPortal.Application.Constants;
using ELVIREN.RepairShopPortal.Application.Models;

namespace ELVIREN.RepairShopPortal.Application.Services
{
    public class MembershipService(
        ILogger<MembershipService> logger,
        IMembershipApiClient api,
        RspDataService dataService)
    {
        public async Task<string> GetMembership(GetMembershipRequest request)
        {
            var firstName = request.MemberFirstname;
            var lastName = request.MemberLastname;
            var zip = request.Cust_Zip;
            var street = GetStreetNumber(request.Address1);
            logger.LogDebug(
                "Scraping membership number. FirstName:{FirstName}, LastName:{LastName}, Zip:{Zip}, Street:{Street}",
                firstName, lastName, zip,
                street);

            // Street may be null here; only the first name, last name and zip must be present
            // before the API is called.
            if (firstName == null || lastName == null || zip == null) return "INVALID";

            var membershipNumber = await api.GetMembershipNumber(
                firstName,
                lastName,
                zip,
                street
            );

            return membershipNumber ?? "INVALID";
        }

        private static string? GetStreetNumber(string? address)
        {
            // Concatenates every digit in the address, so "12 Oak St Apt 4" yields "124". A null
            // or empty address gives null, and an address with no digits gives an empty string.
            if (string.IsNullOrEmpty(address))
                return null;

            var stringBuilder = new StringBuilder();

            foreach (var c in address)
                if (char.IsDigit(c))
                    stringBuilder.Append(c);

            return stringBuilder.ToString();
        }

        public async Task SyncMembershipNumber(string bigID)
        {
            var insertedCount = 0;
            try
            {
                var members = (await dataService.GetMembersToScrapeV2(bigID, macId: SystemData.MacId, ip: SystemData.Ip)).ToList();

                foreach (var member in members)
                {
                    var membershipNumber = await GetMembership(member);
                    logger.LogDebug("Membership number: {MembershipNumber}", membershipNumber);
                    var inserted = await dataService.InsertMembershipData(member, membershipNumber);
                    insertedCount += inserted;
                }
            }
            catch (Exception ex)
            {
                // A failure stops the loop. Rows already inserted stay, and the error is logged
                // but not rethrown.
                logger.LogError(ex, "Failed to sync membership number");
            }
        }
    }
}
