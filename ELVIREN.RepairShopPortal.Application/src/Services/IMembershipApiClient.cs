using System.Threading.Tasks;

namespace ELVIREN.RepairShopPortal.Application.Services
{
    /// <summary>
    /// Defines a contract for services that retrieve membership information.
    /// </summary>
    public interface IMembershipApiClient
    {
        /// <summary>
        /// Retrieves the membership number for a user based on their name and active zip code
        /// </summary>
        /// <param name="firstName">The first name of the user</param>
        /// <param name="lastName">The last name of the user</param>
        /// <param name="zipCode">The zip code of the user</param>
        /// <param name="streetNumber">Street Number for the address</param>
        /// <returns>Membership number.</returns>
        Task<string> GetMembershipNumber(string firstName, string lastName, string zipCode, string streetNumber = null);
    }
}
