using System.Net;
using System.Net.Http.Json;

namespace ELVIREN.RepairShopPortal.Application.Services
{
    /// <summary>
    /// Looks up membership numbers over the membership API at the HttpClient's base address.
    /// </summary>
    public class MembershipApiClient(HttpClient http) : IMembershipApiClient
    {
        /// <returns>The number, or null when no member matches.</returns>
        public async Task<string> GetMembershipNumber(string firstName, string lastName, string zipCode, string streetNumber = null)
        {
            using var response = await http.GetAsync(
                $"membership?firstName={Uri.EscapeDataString(firstName)}&lastName={Uri.EscapeDataString(lastName)}" +
                $"&zipCode={Uri.EscapeDataString(zipCode)}&streetNumber={Uri.EscapeDataString(streetNumber ?? "")}");
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null!;
            }

            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<MembershipResponse>())!.MembershipNumber;
        }

        private sealed record MembershipResponse(string MembershipNumber);
    }
}
