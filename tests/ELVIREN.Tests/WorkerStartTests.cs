using ELVIREN.Shared.Application.Repositories;
using StandIns;

namespace ELVIREN.Tests;

public class WorkerStartTests
{
    [Fact]
    public async Task The_start_runs_one_sync_pass_on_the_stand_ins()
    {
        await using var standIns = await StandInServices.StartStandInsAsync();

        standIns.RunWorker();

        var completed = standIns.Portal.Orders["1001"];
        Assert.Equal("Completed", completed.Status.Status);
        // Of order 1001's two shop rows the later one, listed second, is the one used.
        Assert.Equal(("RO-5001", 410.5.ToString()), (completed.OrderNumber, completed.TotalCost));
        Assert.Equal("In Progress", standIns.Portal.Orders["1002"].Status.Status);
        IRepository sms = new SqlServerStandIn(standIns.Infisical.Secrets["ConnectionStrings__AutoRepairSMS"]);
        var stored = (await sms.GetDataTableUsingSPAsync("SELECT MemberLastname, MembershipNumber FROM MemNums ORDER BY Id", [])).Rows;
        Assert.Equal([("Doe", "4290001001"), ("Reed", "INVALID")], stored.Cast<System.Data.DataRow>().Select(r => (r[0], r[1])));
    }

    [Fact]
    public async Task A_refused_Infisical_login_stops_the_start()
    {
        await using var standIns = await StandInServices.StartStandInsAsync();

        Assert.Throws<HttpRequestException>(() => standIns.RunWorker("--Infisical:ClientSecret=wrong"));
        // Order 1001 stays In Progress, so the start stopped before any sync pass.
        Assert.Equal("In Progress", standIns.Portal.Orders["1001"].Status.Status);
    }
}
