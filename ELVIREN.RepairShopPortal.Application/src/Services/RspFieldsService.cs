/*
 * Synchronously loads the enabled rows of the RspFieldMapping table from the CSI database, ordered
 * by Field, Source and Target. DependencyInjection calls it once to build the shared mapping
 * array.
 */
using Microsoft.Extensions.DependencyInjection;
using ELVIREN.RepairShopPortal.Application.Models;
using ELVIREN.Shared.Application.Repositories;
using ELVIREN.Shared.Application.ValueObjects;

namespace ELVIREN.RepairShopPortal.Application.Services
{
    public class RspFieldsService([FromKeyedServices("CSI")] IRepository repo)
    {
        public RspFieldMappingResponse[] GetFieldMappings()
            => repo.GetData<RspFieldMappingResponse>(new DatabaseQuerySpecification
            {
                Columns = "*",
                TableName = "[dbo].[RspFieldMapping]",
                Predicate = "IsEnabled=1",
                OrderBy = "[Field], [Source], [Target]"
            }).ToArray();
    }
}
