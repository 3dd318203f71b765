/*
 * Wraps the AutoRepairSMS database calls used during scraping: fetching members to look up,
 * reading and matching scraped data, and inserting membership numbers and matched records. Several
 * calls pass the machine identity from SystemData (MacId and Ip) to the stored procedures.
 * InsertRSPScrapeAAAMember brackets its insert with progress rows written through LogService.
 */
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ELVIREN.RepairShopPortal.Application.Constants;
using ELVIREN.RepairShopPortal.Application.Models;
using ELVIREN.Shared.Application.Builders;
using ELVIREN.Shared.Application.Repositories;

namespace ELVIREN.RepairShopPortal.Application.Services
{
    public class RspDataService(
        [FromKeyedServices("AutoRepairSMS")] IRepository repo,
        LogService logService,
        ILogger<RspDataService> logger)
    {
        public async Task<int> InsertMembershipData(GetMembershipRequest req, string memberNumber)
        {
            // A null request inserts nothing and reports zero affected rows instead of throwing.
            if (req == null) return 0;

            // CreatedAt uses UTC from the application clock, unlike the log table, which takes its
            // time from the database.
            var builder = new SqlQueryBuilder()
                .Insert("dbo.MemNums")
                .Set("MembershipNumber", memberNumber)
                .Set("MemberFirstname", req.MemberFirstname)
                .Set("MemberLastname", req.MemberLastname)
                .Set("Phone1", req.Phone1)
                .Set("Phone2", req.Phone2)
                .Set("Phone3", req.Phone3)
                .Set("CUST_ADDRESS1", req.Address1)
                .Set("CUST_ADDRESS2", req.Address2)
                .Set("Cust_City", req.City)
                .Set("Cust_State", req.ST)
                .Set("Cust_Zip", req.Cust_Zip)
                .Set("Cust_Email_Address", req.EmailAddress)
                .Set("CreatedAt", DateTime.UtcNow);

            // Execute insert
            return await repo.ExecuteAsync(builder.Build(), builder.Parameters, CommandType.Text)
                .ConfigureAwait(false);
        }

        // Call stored procedure: dbo.InsertRSPScrapeData_v3_MacAndIP
        public async Task<GetMembershipRequest[]> GetMembersToScrapeV2(string customerID, string macId, string ip)
        {
            return await repo.GetDataAsync<GetMembershipRequest>(
                "[dbo].[InsertRSPScrapeData_v3_MacAndIP]",
                new { customerID = customerID, macId = macId, ip = ip }
                ).ConfigureAwait(false);
        }


        // Call stored procedure: dbo.InsertRSPScrapeData_MacAndIP
        public async Task<DataSet> GetRecentAndMatchScrapData(string bigId)
        {
            // Sends the same three values as GetMembersToScrapeV2, but by name with @ prefixes,
            // and returns a DataSet so that more than one result table can come back.
            return await repo.GetDataSetUsingSPAsync(query: "dbo.InsertRSPScrapeData_MacAndIP",
                new[]
                {
                    new KeyValuePair<string, string>("@BigID", bigId),
                    new KeyValuePair<string, string>("@MacID", SystemData.MacId),
                    new KeyValuePair<string, string>("@IP", SystemData.Ip)
                }, CommandType.StoredProcedure).ConfigureAwait(false);
        }
        /// <summary>
        /// Unlike the calls above, this one sends no machine identity; the BigId alone selects the
        /// rows.
        /// </summary>
        public async Task<DataTable> GetScrapData(string bigId) =>
            await repo.GetDataTableUsingSPAsync(
                query: "GetRSPScrapDataByBigId",
                parameters: new Dictionary<string, string> { ["@BigId"] = bigId },
                commandType: CommandType.StoredProcedure);

        // Call stored procedure: dbo.InsertRSPScrapUpdateMatchRecord
        public async Task<int> InsertRSPScrapUpdateMatchRecord(RSPScrapDataModel model)
            => await repo.InsertRecords("dbo.InsertRSPScrapUpdateMatchRecord", model);

        public async Task InsertRSPScrapeAAAMember(RSPScrapDataModel model)
        {
            try
            {
                // The first progress row is written before the insert. The success row is written
                // only if InsertRecords did not throw.
                await logService.InsertRSPScrapErrorlog("Inserting RSP Scrape Data for Update",
                    "InsertRSPScrapeAAAMember", "Common", "Processing", "2414", model.BigId);

                await repo.InsertRecords("dbo.InsertRSPScrapeAAAMember", model);

                await logService.InsertRSPScrapErrorlog("Inserted RSP Scrape Data for Update",
                    "InsertRSPScrapeDataForUpdate", "Common", RspScrapStatus.Success, "2450", model.BigId);
            }
            catch (Exception ex)
            {
                // Errors from the insert are logged and swallowed, so callers cannot tell a failed
                // insert from a successful one. Failures of the log writes themselves are already
                // absorbed inside LogService.
                logger.LogError(ex, "Failed to insert aaa member");
            }
        }
    }
}
