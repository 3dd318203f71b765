using System.Data;
using ELVIREN.Clients.RepairShopPortal.Contracts;
using ELVIREN.RepairShopPortal.Application.Models;
using ELVIREN.RepairShopPortal.Domain.ValueObjects;

namespace ELVIREN.RepairShopPortal.Application.Services
{
    /// <summary>
    /// One sync pass: completes the portal orders that shop-system records match, then looks up
    /// membership numbers, for every account set to sync.
    /// </summary>
    public class RspSyncService(
        RspAccountService accountService,
        RspDataService dataService,
        OrderMatchEngine matchEngine,
        IRepairShopPortalClient client,
        LogService logService,
        MembershipService membershipService)
    {
        public async Task Sync()
        {
            foreach (var account in await accountService.GetAccounts())
            {
                if (account.AutoRunRspSync == true)
                {
                    await SyncAccount(account);
                }
            }
        }

        /// <summary>
        /// Each portal order (UserId) is matched with its latest shop-system row; a failure is
        /// logged and the next order goes on.
        /// </summary>
        public async Task SyncAccount(RspAccount account)
        {
            if (account.AutoMatchRecord)
            {
                var data = await dataService.GetRecentAndMatchScrapData(account.BigId!);
                var rows = data.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>());
                foreach (var order in rows.GroupBy(r => r["UserId"]?.ToString()))
                {
                    try
                    {
                        var row = OrderMatchEngine.GetLatestRecord(order)!;
                        if (matchEngine.CanAutoCompleteRecord(row, account))
                        {
                            await matchEngine.MatchAndCompleteRecord(client, row, account);
                        }
                    }
                    catch (Exception ex)
                    {
                        await logService.InsertRSPScrapErrorlog(ex, account.BigId!);
                    }
                }
            }

            await membershipService.SyncMembershipNumber(account.BigId!);
        }
    }
}
