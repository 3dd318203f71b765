using System.Data;
using ELVIREN.Clients.RepairShopPortal.Contracts;
using ELVIREN.Clients.RepairShopPortal.Dtos.Order;
using ELVIREN.RepairShopPortal.Application.Models;
using ELVIREN.RepairShopPortal.Application.Services;
using ELVIREN.RepairShopPortal.Domain.ValueObjects;

namespace ELVIREN.Tests;

public class OrderMatchEngineTests(StandInServices standIns) : IClassFixture<StandInServices>
{
    /// <summary>
    /// Each access resolves the engine from a fresh scope, as Get creates one per call.
    /// </summary>
    private OrderMatchEngine Engine => standIns.Get<OrderMatchEngine>();

    /// <summary>
    /// The latest shop-system row of order 1001 (every field agrees) or 1002 (nothing agrees).
    /// </summary>
    private async Task<DataRow> Row(string orderId, params (string Column, string Value)[] changes)
    {
        var rows = (await standIns.Get<RspDataService>().GetRecentAndMatchScrapData("shop-001")).Tables[0].Rows.Cast<DataRow>();
        var row = OrderMatchEngine.GetLatestRecord(rows.Where(r => r["UserId"].ToString()!.EndsWith("/" + orderId)))!;
        foreach (var (column, value) in changes)
        {
            row[column] = value;
        }
        return row;
    }

    /// <summary>
    /// Overrides the phone, email and model so those fields no longer agree with the portal order.
    /// </summary>
    private static readonly (string, string)[] OtherContact = [("RSPPhoneNumber", "1"), ("RSPEmail", "x@example.com"), ("RSPModel", "Accord")];

    [Fact]
    public async Task CanAutoCompleteRecord_by_RO_number_at_any_sensitivity_but_never_without_a_category()
    {
        // Order 1002 with nothing agreeing is rejected even at sensitivity 0.
        Assert.False(Engine.CanAutoCompleteRecord(await Row("1002"), new RspAccount { Sensitivity = 0 }));
        // With only the RO number set, written in lowercase, the row passes at sensitivity 6. The
        // same RO with an empty SMSSubCategory fails at default sensitivity.
        Assert.True(Engine.CanAutoCompleteRecord(await Row("1002", ("RSPRepairOrder", "ro-5002")), new RspAccount { Sensitivity = 6 }));
        Assert.False(Engine.CanAutoCompleteRecord(await Row("1002", ("RSPRepairOrder", "RO-5002"), ("SMSSubCategory", "")), new RspAccount()));
    }

    [Fact]
    public async Task CanAutoCompleteRecord_applies_fewer_rules_at_a_higher_sensitivity()
    {
        var nameYearMake = await Row("1001", OtherContact);

        // With phone, email and model differing, the row passes at sensitivity 0 but fails at 3
        // and 6. The untouched row passes at 6.
        Assert.True(Engine.CanAutoCompleteRecord(nameYearMake, new RspAccount { Sensitivity = 0 }));
        Assert.False(Engine.CanAutoCompleteRecord(nameYearMake, new RspAccount { Sensitivity = 3 }));
        Assert.False(Engine.CanAutoCompleteRecord(nameYearMake, new RspAccount { Sensitivity = 6 }));
        Assert.True(Engine.CanAutoCompleteRecord(await Row("1001"), new RspAccount { Sensitivity = 6 }));
    }

    [Fact]
    public async Task CanAutoCompleteRecord_rejects_RO_dates_far_apart_at_sensitivities_1_and_2()
    {
        // Moving RSPRODate far from the order's date fails at sensitivity 1 yet passes at 3, where
        // that rule no longer applies.
        var farApart = await Row("1001", ("RSPRODate", "2026-12-11"));

        Assert.False(Engine.CanAutoCompleteRecord(farApart, new RspAccount { Sensitivity = 1 }));
        Assert.True(Engine.CanAutoCompleteRecord(farApart, new RspAccount { Sensitivity = 3 }));
        Assert.True(Engine.CanAutoCompleteRecord(await Row("1001"), new RspAccount { Sensitivity = 1 }));
    }

    [Fact]
    public async Task CanAutoCompleteRecord_matches_names_through_the_enabled_field_mappings()
    {
        var account = new RspAccount { Sensitivity = 0 };
        (string, string)[] otherLastName = [.. OtherContact, ("RSPLastname", "Smith"), ("SMSLastname", "Smyth")];

        // Robert and Bob pass through the enabled mappings, Roberta and Bob do not, and Mary Jane
        // matches Jane.
        Assert.True(Engine.CanAutoCompleteRecord(await Row("1001", [.. otherLastName, ("RSPFirstname", "Robert"), ("SMSFirstname", "Bob")]), account));
        Assert.False(Engine.CanAutoCompleteRecord(await Row("1001", [.. otherLastName, ("RSPFirstname", "Roberta"), ("SMSFirstname", "Bob")]), account));
        Assert.True(Engine.CanAutoCompleteRecord(await Row("1001", [.. otherLastName, ("RSPFirstname", "Mary Jane"), ("SMSFirstname", "Jane")]), account));
    }

    [Fact]
    public async Task CanAutoCompleteRecord_waits_the_days_set_for_the_status()
    {
        // With 3 days set for in-progress orders, an RO date 2 days back is rejected and one
        // exactly 3 days back is accepted, so the boundary day counts.
        var account = new RspAccount { AutoUpdateAfterRODateInProgress = 3 };

        Assert.False(Engine.CanAutoCompleteRecord(await Row("1001", ("SMSRODate", DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd"))), account));
        Assert.True(Engine.CanAutoCompleteRecord(await Row("1001", ("SMSRODate", DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"))), account));
    }

    [Fact]
    public void GetLatestRecord_takes_the_latest_RO_date_else_the_first_row()
    {
        var table = new DataTable();
        table.Columns.Add("SMSRODate", typeof(object));
        // "unknown" is not a date; among the dates, March (rows[2]) wins though February is listed
        // after it. A single row is returned even when its date is unusable, and an empty input
        // gives null.
        foreach (var date in new object[] { "unknown", new DateTime(2026, 1, 1), new DateTime(2026, 3, 1), new DateTime(2026, 2, 1) })
        {
            table.Rows.Add(date);
        }
        var rows = table.Rows.Cast<DataRow>().ToArray();

        Assert.Same(rows[2], OrderMatchEngine.GetLatestRecord(rows));
        Assert.Same(rows[0], OrderMatchEngine.GetLatestRecord([rows[0]]));
        Assert.Null(OrderMatchEngine.GetLatestRecord([]));
    }

    [Fact]
    public void CanPerformComplete_needs_the_required_fields_and_no_waiting_period()
    {
        // An in-progress order whose RO number is required fails without one, passes once
        // OrderNumber is set, and fails again when a waiting period of 1 day is set or a required
        // odometer is missing.
        var order = new RspOrderResponseFull { Status = { Status = "In Progress" }, FieldConfig = { RoNumber = { Required = true } } };

        Assert.False(OrderMatchEngine.CanPerformComplete(order, new RspAccount()));
        order.OrderNumber = "RO-1";
        Assert.True(OrderMatchEngine.CanPerformComplete(order, new RspAccount()));
        Assert.False(OrderMatchEngine.CanPerformComplete(order, new RspAccount { AutoUpdateAfterRODateInProgress = 1 }));
        order.FieldConfig.VehicleOdometer.Required = true;
        Assert.False(OrderMatchEngine.CanPerformComplete(order, new RspAccount()));
    }

    [Fact]
    public async Task MatchAndCompleteRecord_marks_an_order_not_yet_arrived_as_arrived()
    {
        // Setting 1002 to "Inbound" takes the arrival path: the portal moves it to In Progress and
        // a log row names the order. The category is filled in, but the RO number stays empty.
        standIns.Host.Portal.Orders["1002"].Status.Status = "Inbound";

        var order = await Engine.MatchAndCompleteRecord(standIns.Get<IRepairShopPortalClient>(), await Row("1002"), new RspAccount { BigId = "shop-001" });

        Assert.Equal("In Progress", standIns.Host.Portal.Orders["1002"].Status.Status);
        Assert.Equal("Engine (ENG)", order.RepairService.Category);
        Assert.Null(order.OrderNumber);
        Assert.Contains(await standIns.Rows("AutoRepairSMS", "SELECT * FROM RspScrapLogs"), r => r["Error"].ToString() == "Setting the order as arrived, order id: 1002");
    }

    [Fact]
    public async Task MatchAndCompleteRecord_fills_in_completes_and_records_an_order_in_progress()
    {
        // The full path fills the vehicle, costs and category, completes order 1001 and stores one
        // scrap record. RepairCost 435.5 equals TotalCost 410.5 plus RepairDiscount 25. The stored
        // status carries a leading space.
        var order = await Engine.MatchAndCompleteRecord(standIns.Get<IRepairShopPortalClient>(), await Row("1001"), new RspAccount { BigId = "shop-001" });

        Assert.Equal("Completed", standIns.Host.Portal.Orders["1001"].Status.Status);
        Assert.Equal(("RO-5001", "2HGFC2F59KH000001", 48210, "LX", "ABC1234"), (order.OrderNumber, order.Vehicle.Vin, order.Vehicle.Odometer, order.Vehicle.Trim, order.Vehicle.TagNumber));
        Assert.Equal(("410.5", "25", "435.5"), (order.TotalCost, order.RepairDiscount, order.RepairCost));
        Assert.Equal(("Brakes (BRK)", "Pads (PAD)"), (order.RepairService.Category, order.RepairService.SubCategory));
        var record = Assert.Single((await standIns.Get<RspDataService>().GetScrapData("shop-001")).Rows.Cast<DataRow>());
        Assert.Equal(("1001", "RO-5001", " Completed"), (record["MemberId"], record["RoNumber"], record["Status"]));
    }
}
