// Stand-in for the membership API, a server that can't be had here: the members of
// seed/members.json, looked up under /membership-api/.
using System.Text.Json;

namespace StandIns;

public class MembershipApiStandIn(List<MembershipApiStandIn.Member> members)
{
    public record Member(string FirstName, string LastName, string ZipCode, string? StreetNumber, string MembershipNumber);

    public static MembershipApiStandIn Load(string seedFile)
        => new(JsonSerializer.Deserialize<List<Member>>(File.ReadAllText(seedFile), JsonSerializerOptions.Web)!);

    /// <summary>
    /// The member whose names and zip code equal the query's, ignoring case, and whose street
    /// number equals it when both have one; 404 when none does.
    /// </summary>
    public void Map(WebApplication app)
    {
        app.MapGet("/membership-api/membership", (string? firstName, string? lastName, string? zipCode, string? streetNumber) =>
        {
            var member = members.FirstOrDefault(m =>
                Same(m.FirstName, firstName) && Same(m.LastName, lastName) && Same(m.ZipCode, zipCode) &&
                (string.IsNullOrEmpty(m.StreetNumber) || string.IsNullOrEmpty(streetNumber) || m.StreetNumber == streetNumber));
            return member == null ? Results.NotFound() : Results.Ok(new { membershipNumber = member.MembershipNumber });
        });
    }

    private static bool Same(string a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
