/*
 * Reads repair-shop account records from the Accounts database by running
 * dbo.RSP_List_Locations_Logins and returning them as an RspAccount array.
 */
using Microsoft.Extensions.DependencyInjection;
using ELVIREN.RepairShopPortal.Domain;
using ELVIREN.RepairShopPortal.Domain.ValueObjects;
using ELVIREN.Shared.Application.Repositories;

namespace ELVIREN.RepairShopPortal.Application.Services
{
    public class RspAccountService
    {
        private readonly IRepository _repo;
        public RspAccountService([FromKeyedServices("Accounts")] IRepository repo)
            => _repo = repo;
        public async Task<RspAccount[]> GetAccounts() =>
            await _repo.GetDataAsync<RspAccount>("dbo.RSP_List_Locations_Logins");
    }
}
