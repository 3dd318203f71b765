/*
 * Matches RSP orders against SMS records held in DataRow objects and writes the matched data back
 * through the RSP client. CanAutoCompleteRecord compares the RSP-prefixed and SMS-prefixed columns
 * of one row under the account's sensitivity tier. GetLatestRecord picks the row with the newest
 * SMSRODate from a set. MatchAndCompleteRecord loads the order by id and fills its empty fields
 * from the row, then either marks it arrived or updates and completes it and stores a record.
 * Category lookups and field-name mappings come from the shared CachedData instance, and the
 * engine loads categories into it the first time they are needed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ELVIREN.Clients.RepairShopPortal.Contracts;
using ELVIREN.Clients.RepairShopPortal.Dtos.Category;
using ELVIREN.Clients.RepairShopPortal.Dtos.Order;
using ELVIREN.RepairShopPortal.Application.Constants;
using ELVIREN.RepairShopPortal.Application.Mapper;
using ELVIREN.RepairShopPortal.Application.Services;
using ELVIREN.RepairShopPortal.Domain.ValueObjects;

namespace ELVIREN.RepairShopPortal.Application.Models
{
    public class OrderMatchEngine
    {
        private readonly ILogger<OrderMatchEngine> _logger;
        /// <summary>
        /// Shared state: MatchAndCompleteRecord loads categories into it when it is empty, and the
        /// name comparisons read its field mappings.
        /// </summary>
        private readonly CachedData _cache;
        private readonly LogService _logService;
        private readonly RspDataService _dataService;
        /// <summary>
        /// These three constants are passed unchanged as labels on the log entry written before an
        /// order is set arrived.
        /// </summary>
        private const string MethodName = "UpdateOrders";
        private const string ClassName = "FormRSPScrapeExtensions";
        private const string LineNumber = "2857";

        public OrderMatchEngine(ILogger<OrderMatchEngine> logger, CachedData cache, LogService logService,
            RspDataService dataService)
        {
            _logger = logger;
            _cache = cache;
            _logService = logService;
            _dataService = dataService;
        }

        /// <summary>
        /// Returns false for an order in In Progress, Inbound or Referred status (any letter case)
        /// whenever the account sets a positive delay for that status. Otherwise it returns false
        /// at the first field that the order's field configuration marks required but that is
        /// empty, and true if there is none.
        /// </summary>
        public static bool CanPerformComplete(RspOrderResponseFull order, RspAccount account)
        {
            if (
                string.Equals(order.Status.Status, "In Progress", StringComparison.OrdinalIgnoreCase) &&
                account.AutoUpdateAfterRODateInProgress > 0
            )
            {
                return false;
            }

            if (
                string.Equals(order.Status.Status, "Inbound", StringComparison.OrdinalIgnoreCase) &&
                account.AutoUpdateAfterRODateInbound > 0
            )
            {
                return false;
            }

            if (
                string.Equals(order.Status.Status, "Referred", StringComparison.OrdinalIgnoreCase) &&
                account.AutoUpdateAfterRODateReferred > 0
            )
            {
                return false;
            }

            if (order.FieldConfig.MemberNumber.Required && string.IsNullOrEmpty(order.Member.MemberNumber))
            {
                return false;
            }

            if (order.FieldConfig.MemberPhoneNumber.Required && string.IsNullOrEmpty(order.Member.PhoneNumber))
            {
                return false;
            }

            if (order.FieldConfig.MemberFirstName.Required && string.IsNullOrEmpty(order.Member.FirstName))
            {
                return false;
            }

            if (order.FieldConfig.MemberLastName.Required && string.IsNullOrEmpty(order.Member.LastName))
            {
                return false;
            }

            if (order.FieldConfig.MemberEmail.Required && string.IsNullOrEmpty(order.Member.Email))
            {
                return false;
            }

            if (order.FieldConfig.VehicleModel.Required && string.IsNullOrEmpty(order.Vehicle.Model))
            {
                return false;
            }

            if (order.FieldConfig.VehicleYear.Required && string.IsNullOrEmpty(order.Vehicle.Year))
            {
                return false;
            }

            if (order.FieldConfig.VehicleMake.Required && string.IsNullOrEmpty(order.Vehicle.Make))
            {
                return false;
            }

            if (order.FieldConfig.VehicleTrim.Required && string.IsNullOrEmpty(order.Vehicle.Trim))
            {
                return false;
            }

            // Odometer is checked for null rather than for emptiness, so a stored 0 counts as
            // present.
            if (order.FieldConfig.VehicleOdometer.Required && order.Vehicle.Odometer == null)
            {
                return false;
            }

            if (order.FieldConfig.VehicleColor.Required && string.IsNullOrEmpty(order.Vehicle.Color))
            {
                return false;
            }

            if (order.FieldConfig.VehicleLicenseState.Required && string.IsNullOrEmpty(order.Vehicle.TagState))
            {
                return false;
            }

            if (order.FieldConfig.VehicleLicenseNumber.Required && string.IsNullOrEmpty(order.Vehicle.TagNumber))
            {
                return false;
            }

            if (order.FieldConfig.RoNumber.Required && string.IsNullOrEmpty(order.OrderNumber))
            {
                return false;
            }

            if (order.FieldConfig.ServiceCategory.Required && string.IsNullOrEmpty(order.RepairService.Category))
            {
                return false;
            }

            if (order.FieldConfig.InvoiceTotal.Required && string.IsNullOrEmpty(order.TotalCost))
            {
                return false;
            }

            if (order.FieldConfig.ServiceSubCategory.Required && string.IsNullOrEmpty(order.RepairService.SubCategory))
            {
                return false;
            }

            if (order.FieldConfig.MemberDiscount.Required && string.IsNullOrEmpty(order.RepairDiscount))
            {
                return false;
            }

            if (order.FieldConfig.VehicleType.Required && string.IsNullOrEmpty(order.Vehicle.VehicleType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether a row's portal and shop-system sides are the same order. Rules run from
        /// loosest to strictest and the first one that passes returns true, so a higher sensitivity
        /// tier skips every looser rule below its own.
        /// </summary>
        public bool CanAutoCompleteRecord(DataRow row, RspAccount account)
        {
            // A row that lacks either the SMS category or the SMS subcategory is never
            // auto-completed, whatever else matches.
            string category = row["SMSCategory"]?.ToString() ?? string.Empty;
            string subCategory = row["SMSSubCategory"]?.ToString() ?? string.Empty;
            if (string.IsNullOrEmpty(category) || string.IsNullOrEmpty(subCategory))
            {
                return false;
            }

            // When SMSRODate parses, a row whose status has a delay must wait that many days after
            // its RO date. With a delay of 3, a row dated day 10 returns false on days 10 to 12
            // and passes from day 13. Other statuses skip this wait, and so do dates that do not
            // parse.
            if (DateTime.TryParse(Convert.ToString(row["SMSRODate"]), out DateTime smsRODate))
            {
                string status = row["Status"]?.ToString()?.Trim() ?? string.Empty;
                if (string.Equals(status, "In Progress", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime d = smsRODate.Date.AddDays(account.AutoUpdateAfterRODateInProgress);
                    if (DateTime.Today < d) return false;
                }
                else if (string.Equals(status, "Inbound", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime d = smsRODate.Date.AddDays(account.AutoUpdateAfterRODateInbound);
                    if (DateTime.Today < d) return false;
                }
                else if (string.Equals(status, "Referred", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime d = smsRODate.Date.AddDays(account.AutoUpdateAfterRODateReferred);
                    if (DateTime.Today < d) return false;
                }
            }

            // Stays 1 when RSPRODate does not parse, which still passes both the 5-day and the
            // 1-day limits below.
            decimal totalDays = 1;

            if (DateTime.TryParse(Convert.ToString(row["RSPRODate"]), out DateTime rspRODate))
            {
                // This is the RSP date minus the SMS date, so it is negative when the RSP date is
                // earlier, and every use takes Math.Abs. For example, an RSP date 2 days before
                // the SMS date gives -2, an absolute gap of 2.
                totalDays = Convert.ToDecimal((rspRODate - smsRODate).TotalDays);
            }

            string RSPRepairOrder = row["RSPRepairOrder"]?.ToString() ?? string.Empty;
            string SMSRONumber = row["SMSRONumber"]?.ToString() ?? string.Empty;
            // A matching RO number returns true before any sensitivity rule runs. AreEqual never
            // matches two blank values, so empty RO numbers fall through.
            if (AreEqual(RSPRepairOrder, SMSRONumber)) { return true; }
            string RSPPhoneNumber = row["RSPPhoneNumber"]?.ToString() ?? string.Empty;
            string SMSMemberPhoneNumber = row["SMSMemberPhoneNumber"]?.ToString() ?? string.Empty;
            string RSPYear = row["RSPYear"]?.ToString() ?? string.Empty;
            string SMSYear = row["SMSYear"]?.ToString() ?? string.Empty;
            string RSPMake = row["RSPMake"]?.ToString() ?? string.Empty;
            string SMSMake = row["smsMake"]?.ToString() ?? string.Empty;
            string RSPModel = row["RSPModel"]?.ToString() ?? string.Empty;
            string SMSModel = row["SMSModel"]?.ToString() ?? string.Empty;
            string RSPFirstname = row["RSPFirstname"]?.ToString() ?? string.Empty;
            string SMSFirstname = row["SMSFirstname"]?.ToString() ?? string.Empty;
            string RSPLastname = row["RSPLastname"]?.ToString() ?? string.Empty;
            string SMSLastname = row["SMSLastname"]?.ToString() ?? string.Empty;
            string RSPEmail = row["RSPEmail"]?.ToString() ?? string.Empty;
            string SMSEmail = row["SMSEmail"]?.ToString() ?? string.Empty;

            // Index 0 or null is the loosest tier (1) and 6 or anything unknown is the strictest
            // (5), so a higher index lets fewer of the rules below apply.
            var sense = GetSensitivityFromIndex(account.Sensitivity);


            // Tiers 1.1 and 1.2 reject any pair more than 5 days apart before any rule runs. Tier
            // 1 has no such cutoff, and tiers 2 and above apply no day limit except in the final
            // rule.
            if (sense == 1.1m || sense == 1.2m)
            {
                if (Math.Abs(totalDays) > 5)
                {
                    return false;
                }
            }

            // Tier 1 only: either name matching, plus equal year and make, is enough, with no date
            // limit.
            if (sense <= 1)
            {
                if ((AreFirstNameEqual(RSPFirstname, SMSFirstname) || AreLastNameEqual(RSPLastname, SMSLastname)))
                {
                    if (AreEqual(RSPYear, SMSYear) && AreEqual(RSPMake, SMSMake)) { return true; }
                }

            }

            // Tiers up to 1.1: both first and last name match, and the dates are at most 5 days
            // apart.
            if (sense <= 1.1m)
            {
                if (AreFirstNameEqual(RSPFirstname, SMSFirstname) && AreLastNameEqual(RSPLastname, SMSLastname) && Math.Abs(totalDays) <= 5)
                {
                    return true;
                }
            }

            // Tiers up to 1.2: a matching phone or email, plus at least one matching name, with
            // the dates at most 5 days apart.
            if (sense <= 1.2m)
            {
                if (AreEqual(RSPPhoneNumber, SMSMemberPhoneNumber) || AreEqual(RSPEmail, SMSEmail))
                {
                    if (AreFirstNameEqual(RSPFirstname, SMSFirstname) || AreLastNameEqual(RSPLastname, SMSLastname))
                    {
                        if (Math.Abs(totalDays) <= 5)
                        {
                            return true;
                        }
                    }
                }
            }

            // Tiers up to 2: one matching name, equal year and make, and models where one is a
            // prefix of the other.
            if (sense <= 2)
            {
                if (AreFirstNameEqual(RSPFirstname, SMSFirstname) || AreLastNameEqual(RSPLastname, SMSLastname))
                {
                    if (AreEqual(RSPYear, SMSYear) && AreEqual(RSPMake, SMSMake) && AreLike(RSPModel, SMSModel)) { return true; }
                }
            }

            // Tiers up to 3: a matching phone or email plus equal year and make, with no name
            // needed.
            if (sense <= 3)
            {
                if (AreEqual(RSPPhoneNumber, SMSMemberPhoneNumber) || AreEqual(RSPEmail, SMSEmail))
                {
                    if (AreEqual(RSPYear, SMSYear) && AreEqual(RSPMake, SMSMake))
                    {
                        return true;
                    }
                }
            }

            // Tiers up to 4: a matching phone or email plus equal year and make.
            if (sense <= 4)
            {
                if (AreEqual(RSPPhoneNumber, SMSMemberPhoneNumber) || AreEqual(RSPEmail, SMSEmail))
                {
                    if (AreEqual(RSPYear, SMSYear) && AreEqual(RSPMake, SMSMake))
                    { return true; }
                }
            }

            // Tier 5, and any unknown index: contact, at least one name, and exact year, make and
            // model must all agree.
            if (sense <= 5)
            {
                if (AreEqual(RSPPhoneNumber, SMSMemberPhoneNumber) || AreEqual(RSPEmail, SMSEmail))
                {
                    if (AreFirstNameEqual(RSPFirstname, SMSFirstname) || AreLastNameEqual(RSPLastname, SMSLastname))
                    {
                        if (AreEqual(RSPYear, SMSYear) && AreEqual(RSPMake, SMSMake) && AreEqual(RSPModel, SMSModel)) { return true; }
                    }
                }
            }

            // Runs at every tier. An equal last name matches when the RSP side has no year, make
            // or model and the dates are at most 1 day apart, or when RSPRODate did not parse and
            // the default of 1 remains.
            if (AreEqual(RSPLastname, SMSLastname))
            {
                if (string.IsNullOrWhiteSpace(RSPYear) && string.IsNullOrWhiteSpace(RSPMake) && string.IsNullOrWhiteSpace(RSPModel) && Math.Abs(totalDays) <= 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the order named by the row, fills its blanks from the row and sends it back
        /// through the client. It returns the order from the last client call, either the updated
        /// order or the completed one.
        /// </summary>
        public async Task<RspOrderResponseFull> MatchAndCompleteRecord(IRepairShopPortalClient client, DataRow row,
            RspAccount account)
        {
            _logger.LogDebug("Executing match and complete record");
            string userId = row["UserId"]?.ToString() ?? string.Empty;
            // The order id is the last '/'-separated segment of UserId, so "x/y/42" gives "42". A
            // UserId with no '/' is used whole.
            string orderId = userId.Split('/').LastOrDefault() ?? string.Empty;
            RspOrderResponseFull order = await client.GetOrderById(orderId);
            string status = order.Status.Status;
            // The order's own category wins, and the RSP column and then the SMS column fill it
            // only when it is empty.
            string category = GetStringValue(order.RepairService.Category, row, "RSPCategory", "SMSCategory");
            string subCategory = GetStringValue(order.RepairService.SubCategory, row, "RSPSubCategory", "SMSSubCategory");
            // Categories are fetched once and kept in the shared cache, so later calls and other
            // rows reuse them.
            if (_cache.IsEmptyCategories)
            {
                _cache.Categories = await client.GetCategories();
            }

            RspCategoriesResponse? cat1 = _cache.GetCategory(category);
            RspCategoriesChildResponse? cat2 = _cache.GetSubCategory(cat1, subCategory);
            // Category and subcategory are replaced by the cached display names, and they become
            // null when a lookup finds no entry.
            order.RepairService.Category = cat1?.DisplayName;
            order.RepairService.SubCategory = cat2?.DisplayName;
            // Orders in these statuses are only set arrived and updated. They are not completed,
            // and no match record is stored on this pass.
            if (CanSetArrived(status))
            {
                await _logService.InsertRSPScrapErrorlog($"Setting the order as arrived, order id: {orderId}",
                    MethodName, ClassName, RspScrapStatus.Pending,
                    LineNumber, account.BigId, "");
                await client.SetArrived(orderId, "Record Find In SMS");
                return await client.UpdateOrder(order);
            }

            // Each vehicle field keeps the order's value and falls back to the named columns in
            // order. Make, model, year and trim fall back to ACES columns, not SMS ones.
            order.Vehicle.Vin = GetStringValue(order.Vehicle.Vin, row, "RSPVin", "SMSVin");
            order.Vehicle.Make = GetStringValue(order.Vehicle.Make, row, "RSPMake", "ACESMake");
            order.Vehicle.Model = GetStringValue(order.Vehicle.Model, row, "RSPModel", "ACESModel");
            order.Vehicle.Year = GetStringValue(order.Vehicle.Year, row, "RSPYear", "ACESYear");
            order.Vehicle.Trim = GetStringValue(order.Vehicle.Trim, row, "RSPTrim", "ACESTrim");
            // Odometer becomes 0 when neither the order nor either column supplies an integer.
            order.Vehicle.Odometer = GetIntValue(order.Vehicle.Odometer, row, "RSPOdometer", "SMSOdometer");
            order.Vehicle.TagState = GetStringValue(order.Vehicle.TagState, row, "VehLicenseST");
            order.Vehicle.TagNumber = GetStringValue(order.Vehicle.TagNumber, row, "VehLicenseNum");
            order.OrderNumber = GetStringValue(order.OrderNumber, row, "RSPRepairOrder", "SMSRONumber");
            // Discount and total come only from the row, taking the RSP column first, and ignore
            // whatever amounts the order already held.
            string discount = GetStringValue("", row, "RSPDisc", "SMSDisc");
            string smsTotal = GetStringValue("", row, "RSPTotal", "SMSTotal");
            string memberNumber = GetStringValue(order.Member.MemberNumber, row, "RSPMemberNumber", "SMSMemberNumber");
            // memberNumber already equals the order's value when one is set, so this assignment
            // only takes effect when the order had none.
            if (string.IsNullOrEmpty(order.Member.MemberNumber))
            {
                order.Member.MemberNumber = memberNumber;
            }

            // Blank or unparsable text leaves a value at 0. RepairCost is total plus discount, so
            // a total of 90 and a discount of 10 give 100.
            double.TryParse(discount, out double discountValue);
            double.TryParse(smsTotal, out double totalValue);
            double amount = totalValue + discountValue;
            order.RepairCost = amount.ToString();
            order.RepairDiscount = discountValue.ToString();
            order.TotalCost = totalValue.ToString();
            // The filled order is sent with UpdateOrder and the returned order is completed. The
            // completed order is then mapped with the account's BigId and stored.
            order = await client.UpdateOrder(order);
            order = await client.CompleteOrder(order);
            await _dataService.InsertRSPScrapUpdateMatchRecord(OrderMapper.MapToRspScrapData(order, account.BigId));
            return order;
        }

        /// <summary>
        /// Returns the row with the latest SMSRODate, or null for an empty sequence. The first row
        /// is the starting pick even when its SMSRODate is not a DateTime. A later row replaces it
        /// only if its value is a DateTime strictly later, so ties keep the earlier row and date
        /// text is never parsed.
        /// </summary>
        public static DataRow? GetLatestRecord(IEnumerable<DataRow> enumerable)
        {
            DataRow? dr = null;
            DateTime max = DateTime.MinValue;
            foreach (DataRow row in enumerable)
            {
                if (dr == null)
                {
                    dr = row;
                    if (row["SMSRODate"] is DateTime firstDate)
                    {
                        max = firstDate;
                    }
                }
                else
                {
                    if (row["SMSRODate"] is DateTime date)
                    {
                        if (date > max)
                        {
                            dr = row;
                            max = date;
                        }
                    }
                }
            }

            return dr;
        }

        /// <summary>
        /// Tiers 1.1 and 1.2 are decimals so that the &lt;= comparisons in CanAutoCompleteRecord
        /// place indexes 1 and 2 between tier 1 and tier 2.
        /// </summary>
        private static decimal GetSensitivityFromIndex(int? index)
        {
            switch (index)
            {
                case null:
                case 0: return 1;
                case 1: return 1.1m;
                case 2: return 1.2m;
                case 3: return 2;
                case 4: return 3;
                case 5: return 4;
                case 6: return 5;
                default: return 5;
            }
        }

        /// <summary>
        /// Ignores case. A null or empty first value never matches, so two blank fields are not
        /// treated as equal.
        /// </summary>
        private static bool AreEqual(string first, string second)
        {
            return !string.IsNullOrEmpty(first) && first.Equals(second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when either value starts with the other, ignoring case, so "Civic" and "Civic LX"
        /// match. An empty first value always gives false.
        /// </summary>
        private static bool AreLike(string? first, string? second)
        {
            if (string.IsNullOrEmpty(first))
            {
                return false;
            }

            return (first.StartsWith(second, StringComparison.OrdinalIgnoreCase)) ||
                   second.StartsWith(first, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Both name helpers pass a field name, so cached mappings for that field can also count as
        /// a match.
        /// </summary>
        private bool AreFirstNameEqual(string first, string second)
        {
            return ArePartialFieldEqual(first, second, FieldNames.FirstName);
        }
        private bool AreLastNameEqual(string first, string second)
        {
            return ArePartialFieldEqual(first, second, FieldNames.LastName);
        }
        /// <summary>
        /// An exact match wins. Otherwise both values are split into words and any shared word
        /// counts: "John &amp; Mary" and "mary" share Mary. The words "and" and "or" are dropped,
        /// so they never link two names.
        /// </summary>
        private static bool ArePartialNameMatch(string? first, string? second)
        {
            bool result = AreEqual(first, second);
            first = first ?? "";
            second = second ?? "";

            if (result)
            {
                return result;
            }

            char[] delim = { ' ', '&', '\\', '/', ',', '\'', '-' };
            string[] removableParts = { "and", "or" };

            var parts1 = first.Split(delim, StringSplitOptions.RemoveEmptyEntries)
                .Except(removableParts, StringComparer.OrdinalIgnoreCase)
                .ToList();

            var parts2 = second.Split(delim, StringSplitOptions.RemoveEmptyEntries)
                .Except(removableParts, StringComparer.OrdinalIgnoreCase)
                .ToList();

            result = parts1.Any(x => parts2.Contains(x, StringComparer.OrdinalIgnoreCase));
            return result;
        }

        private bool ArePartialFieldEqual(string? first, string? second, string field)
        {
            bool result = ArePartialNameMatch(first, second);
            if (result)
            {
                return result;
            }

            // With no mappings loaded or no field name given, only the direct comparison counts.
            if (_cache.FieldMappings.Length == 0 || string.IsNullOrEmpty(field))
            {
                return result;
            }

            // Mappings for this field are tried both ways round, first against Target and second
            // against Source, or the reverse. The first hit ends the search.
            foreach (RspFieldMappingResponse map in _cache.FieldMappings.Where(x=> string.Equals(x.Field, field, StringComparison.OrdinalIgnoreCase)))
            {
                bool r1 = ArePartialNameMatch(first, map.Target) && ArePartialNameMatch(second, map.Source);
                bool r2 = ArePartialNameMatch(first, map.Source) && ArePartialNameMatch(second, map.Target);
                if (r1 || r2)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches the four statuses by exact, case-sensitive text, unlike the case-insensitive
        /// status checks elsewhere in this class.
        /// </summary>
        private static bool CanSetArrived(string status)
        {
            return !string.IsNullOrEmpty(status) && status is "Referred" or "Inbound" or "Not Arrived" or "Appointment";
        }

        /// <summary>
        /// A non-empty initial value wins. Otherwise it returns the first named column with
        /// non-empty text, or an empty string. Every named column must exist in the row's table,
        /// since DataRow's indexer throws for an unknown name.
        /// </summary>
        private static string GetStringValue(string initialValue, DataRow row, params string[] columnNames)
        {
            if (!string.IsNullOrEmpty(initialValue))
            {
                return initialValue;
            }

            foreach (string name in columnNames)
            {
                string value = row[name]?.ToString() ?? string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// A value already present wins, even 0. Otherwise it returns the first column whose text
        /// parses as an int, or 0, so the result is never null.
        /// </summary>
        private static int GetIntValue(int? initialValue, DataRow row, params string[] columnNames)
        {
            if (initialValue.HasValue)
            {
                return initialValue.Value;
            }

            foreach (string name in columnNames)
            {
                if (int.TryParse(row[name]?.ToString() ?? string.Empty, out int value))
                {
                    return value;
                }
            }

            return 0;
        }
    }
}
