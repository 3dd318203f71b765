using System.Data;
using ELVIREN.Clients.RepairShopPortal.Dtos.Order;
using ELVIREN.RepairShopPortal.Application.Mapper;
using ELVIREN.RepairShopPortal.Application.Models;
using ELVIREN.RepairShopPortal.Application.Services;
using ELVIREN.RepairShopPortal.Domain.ValueObjects;

namespace ELVIREN.Tests;

public class ApplicationServicesTests(StandInServices standIns) : IClassFixture<StandInServices>
{
    private Task<DataRow[]> Rows(string sql) => standIns.Rows("AutoRepairSMS", sql);

    [Fact]
    public async Task SyncMembershipNumber_stores_the_number_found_or_INVALID()
    {
        await standIns.Repository("AutoRepairSMS").ExecuteAsync(
            "INSERT INTO MembersToScrape (BigId, MemberLastname, Cust_Zip) VALUES ('shop-003', 'Doe', '30301')");
        // Rows already in MemNums are counted so that only the ones added by the two calls below
        // are compared.
        var before = (await Rows("SELECT * FROM MemNums")).Length;

        await standIns.Get<MembershipService>().SyncMembershipNumber("shop-001");
        await standIns.Get<MembershipService>().SyncMembershipNumber("shop-003");

        var stored = (await Rows("SELECT * FROM MemNums ORDER BY Id")).Skip(before).Select(r => (r["MemberLastname"], r["MembershipNumber"]));
        // Rows are read in Id order, so the tuples follow the order of the two calls; a member
        // with no number found is stored with the text INVALID.
        Assert.Equal([("Doe", "4290001001"), ("Reed", "INVALID"), ("Doe", "INVALID")], stored);
        Assert.Equal("4290001003", await standIns.Get<MembershipService>().GetMembership(
            new GetMembershipRequest { MemberFirstname = "CARLA", MemberLastname = "mendez", Cust_Zip = "30303", Address1 = "7 Oak Rd" }));
    }

    [Fact]
    public async Task Data_services_read_accounts_mappings_and_match_data()
    {
        var accounts = await standIns.Get<RspAccountService>().GetAccounts();
        // Nullable fields are flattened for the comparison: == true turns a null AutoRunRspSync
        // into false and ?? -1 turns a null Sensitivity into -1, so shop-002's 0 is a stored zero.
        Assert.Equal([("shop-001", true, 6), ("shop-002", false, 0)], accounts.Select(a => (a.BigId, a.AutoRunRspSync == true, a.Sensitivity ?? -1)));
        Assert.True(accounts[0].AutoMatchRecord);

        var mappings = standIns.Get<RspFieldsService>().GetFieldMappings();
        Assert.Equal(["Bill", "Bob"], mappings.Select(m => m.Source));

        var matchData = await standIns.Get<RspDataService>().GetRecentAndMatchScrapData("shop-001");
        // UserId holds an order URL whose last segment is the order id, e.g. .../app/orders/1001
        // gives 1001.
        var userIds = matchData.Tables[0].Rows.Cast<DataRow>().Select(r => r["UserId"].ToString()!.Split('/').Last()).ToArray();
        Assert.Contains("1001", userIds);
        Assert.Contains("1002", userIds);
        Assert.All(matchData.Tables[0].Rows.Cast<DataRow>(), r => Assert.Equal("shop-001", r["BigID"]));
        Assert.Equal(2, (await standIns.Get<RspDataService>().GetMembersToScrapeV2("shop-001", "", "")).Length);
        Assert.Equal(0, await standIns.Get<RspDataService>().InsertMembershipData(null!, "1"));
    }

    [Fact]
    public async Task Data_services_and_error_log_write_their_rows()
    {
        var data = standIns.Get<RspDataService>();
        // No other test in this class uses shop-009, so the reads below filtered on it see only
        // this test's rows.
        var record = OrderMapper.MapToRspScrapData(Order(), "shop-009");

        await data.InsertRSPScrapeAAAMember(record);
        Assert.Equal(1, await data.InsertRSPScrapUpdateMatchRecord(record));
        // The exception is thrown and caught, not just constructed, so the log service gets one
        // that has really been thrown.
        try
        {
            throw new InvalidOperationException("portal refused");
        }
        catch (Exception ex)
        {
            await standIns.Get<LogService>().InsertRSPScrapErrorlog(ex, "shop-009", "42");
        }

        Assert.Equal(2, (await data.GetScrapData("shop-009")).Rows.Count);
        var logs = (await Rows("SELECT * FROM RspScrapLogs WHERE BigId = 'shop-009' ORDER BY Id")).Select(r => (r["ErrorType"], r["Error"], r["MemberId"]));
        // The first two log rows come from the data service calls above, with an empty MemberId;
        // the third holds the exception's full type name, its message and the member id passed in.
        Assert.Equal([("Processing", "Inserting RSP Scrape Data for Update", ""), ("Success", "Inserted RSP Scrape Data for Update", ""),
            ("System.InvalidOperationException", "portal refused", "42")], logs);
    }

    /// <summary>
    /// The nested initializers set properties on the Member, Vehicle, RepairService and Status
    /// objects the order already holds rather than assigning new ones.
    /// </summary>
    private static RspOrderResponseFull Order() => new()
    {
        OrderID = "77", OrderNumber = "RO-77", Type = "Repair", LastUpdatedTime = new DateTime(2026, 12, 1, 9, 30, 0),
        TotalCost = "100", RepairDiscount = "10", RepairCost = "110",
        Member = { FirstName = "Jane", LastName = "Doe" },
        Vehicle = { Year = "2019", Make = "Honda", Odometer = 5, Color = "Blue" },
        RepairService = { Category = "Brakes (BRK)" },
        Status = { Status = "Completed" },
    };

    [Fact]
    public void OrderMapper_flattens_an_order_for_the_shop_tables()
    {
        var inProgress = OrderMapper.MapToInProgressOrder(Order(), "shop-001");
        // The date is LastUpdatedTime in round-trip form with no offset, odometer 5 becomes the
        // text 5, the member number is empty and the status gains a leading space.
        Assert.Equal(("2026-12-01T09:30:00.0000000", "5", "Blue", "", " Completed"), (inProgress.Date, inProgress.Odometer, inProgress.Color, inProgress.MemberNumber, inProgress.Status));
        Assert.Equal("https://rsp.shop-portal.example/app/orders/77", inProgress.UserId);

        var table = OrderMapper.MapToDataTableForInsert([inProgress]);
        Assert.DoesNotContain("Color", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // Amounts land under other names: TotalCost 100 in InvoiceTotal, RepairDiscount 10 in
        // DORDAVIOMemberDiscount, RepairCost 110 in Total.
        Assert.Equal(("shop-001", "RO-77", "Brakes (BRK)", "100", "10", "110"),
            (table.Rows[0]["BigId"], table.Rows[0]["RoNumber"], table.Rows[0]["ServiceCategory"], table.Rows[0]["InvoiceTotal"], table.Rows[0]["DORDAVIOMemberDiscount"], table.Rows[0]["Total"]));

        var record = OrderMapper.MapToRspScrapData(Order(), "shop-001");
        Assert.Equal(("77", "shop-001", inProgress.UserId, "Brakes (BRK)"), (record.MemberId, record.BigId, record.UserId, record.ServiceCategory));
    }

    [Fact]
    public async Task SyncAccount_completes_a_matched_order_skips_an_unmatched_one_and_logs_a_failed_one()
    {
        await standIns.Repository("AutoRepairSMS").ExecuteAsync(
            "INSERT INTO RspMatchData (BigID, UserId, SMSCategory, SMSSubCategory, RSPRepairOrder, SMSRONumber) " +
            "VALUES ('shop-001', 'https://rsp.shop-portal.example/app/orders/404', 'Brakes', 'Pads', 'RO-1', 'RO-1')");
        var account = (await standIns.Get<RspAccountService>().GetAccounts())[0];

        await standIns.Get<RspSyncService>().SyncAccount(account);

        // Order 1001 has a match row and is expected completed; 1002 is expected still In
        // Progress, as the unmatched order the sync skips.
        Assert.Equal("Completed", standIns.Host.Portal.Orders["1001"].Status.Status);
        Assert.Equal("In Progress", standIns.Host.Portal.Orders["1002"].Status.Status);
        Assert.Contains(await Rows("SELECT * FROM RspScrapLogs"), r => r["ErrorType"].ToString() == typeof(HttpRequestException).FullName);
    }
}
