/*
 * Flattens a repair shop order response, with its member, vehicle, repair service and status
 * parts, into one of two flat records: an in-progress order or a scrap data model. Both mappers
 * apply the same field rules. Null strings become empty, the last-updated time is written in
 * round-trip "O" format, the status gets a leading space, and UserId is an order page URL ending
 * in the order ID. In-progress orders can then be packed into a string-typed DataTable for a bulk
 * insert. The class holds no state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using ELVIREN.Clients.RepairShopPortal.Dtos.Order;
using ELVIREN.Clients.RepairShopPortal.Dtos.System;
using ELVIREN.RepairShopPortal.Application.Models;

namespace ELVIREN.RepairShopPortal.Application.Mapper
{
    #region Mapper
    /// <summary>
    /// Provides static methods for mapping repair order data between application models and data transfer objects.
    /// </summary>
    internal static class OrderMapper
    {
        /// <summary>
        /// Maps an <see cref="RspOrderResponseFull"/> to an <see cref="InProgressOrders"/> domain model.
        /// </summary>
        /// <param name="order">The RSP order response object to be mapped. Cannot be null.</param>
        /// <param name="accountId">The big ID to assign to the resulting InProgressOrders object.</param>
        /// <returns>An <see cref="InProgressOrders"/> instance populated with values from the specified RSP order response and
        /// account ID.</returns>   
        public static InProgressOrders MapToInProgressOrder(RspOrderResponseFull order, string accountId)
        {
            // Member, Vehicle, RepairService and Status are dereferenced with no null check, so
            // each must be non-null or this throws a NullReferenceException. Only their leaf
            // values get the empty-string fallback. A null LastUpdatedTime gives an empty Date. A
            // null Status.Status still yields " ", since concatenation treats null as empty. The
            // accountId is copied into BigId unchanged.
            return new InProgressOrders
            {
                Date = order.LastUpdatedTime?.ToString("O") ?? string.Empty,
                MemberNumber = order.Member.MemberNumber ?? string.Empty,
                FirstName = order.Member.FirstName ?? string.Empty,
                LastName = order.Member.LastName ?? string.Empty,
                Phone = order.Member.PhoneNumber ?? string.Empty,
                Email = order.Member.Email ?? string.Empty,
                Year = order.Vehicle.Year ?? string.Empty,
                Make = order.Vehicle.Make ?? string.Empty,
                Model = order.Vehicle.Model ?? string.Empty,
                Vin = order.Vehicle.Vin ?? string.Empty,
                Odometer = order.Vehicle.Odometer.ToString() ?? string.Empty,
                Color = order.Vehicle.Color ?? string.Empty,
                Trim = order.Vehicle.Trim ?? string.Empty,
                RoNumber = order.OrderNumber ?? string.Empty,
                ServiceCategory = order.RepairService.Category ?? string.Empty,
                ServiceSubCategory = order.RepairService.SubCategory ?? string.Empty,
                InvoiceTotal = order.TotalCost ?? string.Empty,
                DORDAVIOMemberDiscount = order.RepairDiscount ?? string.Empty,
                Total = order.RepairCost ?? string.Empty,
                BigId = accountId,
                UserId = $"https://rsp.shop-portal.example/app/orders/{order.OrderID}",
                Status = " " + order.Status.Status,
                Type = order.Type ?? string.Empty,
            };
        }

        /// <summary>
        /// Builds a table whose columns follow the order of the InProgressOrders fields in the
        /// Rows.Add call below, not the property order in MapToInProgressOrder. For example, BigId
        /// sits between Odometer and Trim.
        /// </summary>
        public static DataTable MapToDataTableForInsert(IEnumerable<InProgressOrders> items)
        {
            // Every column is typed string because each value set by the mappers is already a
            // string, including Odometer and the money totals.
            var table = new DataTable();

            // These 22 column names and their order define the table's shape. Renaming or
            // reordering one here means changing the Rows.Add arguments to match.
            table.Columns.Add("Date", typeof(string));
            table.Columns.Add("MemberNumber", typeof(string));
            table.Columns.Add("FirstName", typeof(string));
            table.Columns.Add("LastName", typeof(string));
            table.Columns.Add("Phone", typeof(string));
            table.Columns.Add("Email", typeof(string));
            table.Columns.Add("Year", typeof(string));
            table.Columns.Add("Make", typeof(string));
            table.Columns.Add("Model", typeof(string));
            table.Columns.Add("Vin", typeof(string));
            table.Columns.Add("Odometer", typeof(string));
            table.Columns.Add("BigId", typeof(string));
            table.Columns.Add("Trim", typeof(string));
            table.Columns.Add("RoNumber", typeof(string));
            table.Columns.Add("ServiceCategory", typeof(string));
            table.Columns.Add("ServicesubCategory", typeof(string));
            table.Columns.Add("InvoiceTotal", typeof(string));
            table.Columns.Add("DORDAVIOMemberDiscount", typeof(string));
            table.Columns.Add("Total", typeof(string));
            table.Columns.Add("UserId", typeof(string));
            table.Columns.Add("Status", typeof(string));
            table.Columns.Add("Type", typeof(string));

            // An empty sequence returns a table with all 22 columns and no rows. A null sequence
            // throws when the loop starts.
            foreach (var x in items)
            {
                // Values are assigned to columns by position. Any argument out of order silently
                // lands in the wrong column. For example, swapping Phone and Email would store the
                // email under Phone.
                table.Rows.Add(
x.Date,
x.MemberNumber,
x.FirstName,
x.LastName,
x.Phone,
x.Email,
x.Year,
x.Make,
x.Model,
x.Vin,
x.Odometer,
x.BigId,
x.Trim,
x.RoNumber,
x.ServiceCategory,
x.ServiceSubCategory,
x.InvoiceTotal,
x.DORDAVIOMemberDiscount,
x.Total,
x.UserId,
x.Status,
x.Type
                );
            }

            // The table is handed to the caller, who decides how it is inserted and when it is
            // disposed.
            return table;
        }

        /// <summary>
        /// Maps an <see cref="RspOrderResponseFull"/> to an <see cref="RSPScrapDataModel"/> instance.
        /// </summary>
        /// <param name="order">The RSP order data to map. Cannot be null.</param>
        /// <param name="bigId">The unique identifier to assign to the resulting scrap data.</param>
        /// <returns>An <see cref="RSPScrapDataModel"/> object populated with values from the specified RSP order.</returns>
        public static RSPScrapDataModel MapToRspScrapData(RspOrderResponseFull order, string bigId)
        {
            // This mirrors MapToInProgressOrder, with three differences: Color is not mapped,
            // Odometer has no empty fallback, and MemberId is filled with the order's OrderID
            // rather than a member number. The same non-null requirement holds for Member,
            // Vehicle, RepairService and Status.
            return new RSPScrapDataModel
            {
                Date = order.LastUpdatedTime?.ToString("O") ?? string.Empty,
                MemberNumber = order.Member.MemberNumber ?? string.Empty,
                FirstName = order.Member.FirstName ?? string.Empty,
                LastName = order.Member.LastName ?? string.Empty,
                Phone = order.Member.PhoneNumber ?? string.Empty,
                Email = order.Member.Email ?? string.Empty,
                Year = order.Vehicle.Year ?? string.Empty,
                Make = order.Vehicle.Make ?? string.Empty,
                Model = order.Vehicle.Model ?? string.Empty,
                Vin = order.Vehicle.Vin ?? string.Empty,
                Odometer = order.Vehicle.Odometer.ToString(),
                Trim = order.Vehicle.Trim ?? string.Empty,
                RoNumber = order.OrderNumber ?? string.Empty,
                ServiceCategory = order.RepairService.Category ?? string.Empty,
                ServicesubCategory = order.RepairService.SubCategory ?? string.Empty,
                InvoiceTotal = order.TotalCost ?? string.Empty,
                DORDAVIOMemberDiscount = order.RepairDiscount ?? string.Empty,
                Total = order.RepairCost ?? string.Empty,
                BigId = bigId,
                UserId = $"https://rsp.shop-portal.example/app/orders/{order.OrderID}",
                Status = " " + order.Status.Status,
                Type = order.Type ?? string.Empty,
                MemberId = order.OrderID
            };
        }
    }
    #endregion Mapper
}
