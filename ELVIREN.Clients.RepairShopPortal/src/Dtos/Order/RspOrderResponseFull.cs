/*
 * Shapes one portal order as the portal client reads and writes it in JSON: the order's identity
 * and cost figures as text, plus nested member, vehicle, repair-service, status and field-rule
 * objects. OrderID and every nested object start non-null, so reading Member.FirstName or
 * FieldConfig.VehicleYear.Required needs no parent null check. The exception is a JSON payload
 * with an explicit null for that property, which System.Text.Json assigns as null.
 */
using ELVIREN.Clients.RepairShopPortal.Dtos.System;

namespace ELVIREN.Clients.RepairShopPortal.Dtos.Order;

/// <summary>
/// A portal order with its member, vehicle, repair service, status and the portal's field rules.
/// </summary>
public class RspOrderResponseFull
{
    /// <summary>
    /// Defaults to empty; the client escapes this value into the orders/{id} path of the get-by-id,
    /// update and complete calls.
    /// </summary>
    public string OrderID { get; set; } = "";
    public string? OrderNumber { get; set; }
    public string? Type { get; set; }
    public DateTime? LastUpdatedTime { get; set; }
    /// <summary>
    /// Costs stay as the portal's text; nothing here parses them, so any number or currency
    /// handling belongs to the caller.
    /// </summary>
    public string? TotalCost { get; set; }
    public string? RepairDiscount { get; set; }
    public string? RepairCost { get; set; }
    public RspOrderMember Member { get; set; } = new();
    public RspOrderVehicle Vehicle { get; set; } = new();
    public RspOrderRepairService RepairService { get; set; } = new();
    public RspOrderStatus Status { get; set; } = new();
    public RspOrderFieldConfig FieldConfig { get; set; } = new();
}

public class RspOrderMember
{
    public string? MemberNumber { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Email { get; set; }
}

public class RspOrderVehicle
{
    public string? Year { get; set; }
    public string? Make { get; set; }
    public string? Model { get; set; }
    public string? Vin { get; set; }
    /// <summary>
    /// Odometer is the only numeric field here; Year, like the rest, stays text.
    /// </summary>
    public int? Odometer { get; set; }
    public string? Color { get; set; }
    public string? Trim { get; set; }
    public string? TagState { get; set; }
    public string? TagNumber { get; set; }
    public string? VehicleType { get; set; }
}

public class RspOrderRepairService
{
    public string? Category { get; set; }
    public string? SubCategory { get; set; }
}

/// <summary>
/// Which order fields the portal requires before it accepts a completion.
/// </summary>
public class RspOrderFieldConfig
{
    /// <summary>
    /// Each rule starts with Required false, so a rule absent from the portal's JSON reads as not
    /// required.
    /// </summary>
    public RspFieldRule MemberNumber { get; set; } = new();
    public RspFieldRule MemberPhoneNumber { get; set; } = new();
    public RspFieldRule MemberFirstName { get; set; } = new();
    public RspFieldRule MemberLastName { get; set; } = new();
    public RspFieldRule MemberEmail { get; set; } = new();
    public RspFieldRule VehicleModel { get; set; } = new();
    public RspFieldRule VehicleYear { get; set; } = new();
    public RspFieldRule VehicleMake { get; set; } = new();
    public RspFieldRule VehicleTrim { get; set; } = new();
    public RspFieldRule VehicleOdometer { get; set; } = new();
    public RspFieldRule VehicleColor { get; set; } = new();
    public RspFieldRule VehicleLicenseState { get; set; } = new();
    public RspFieldRule VehicleLicenseNumber { get; set; } = new();
    public RspFieldRule RoNumber { get; set; } = new();
    public RspFieldRule ServiceCategory { get; set; } = new();
    public RspFieldRule InvoiceTotal { get; set; } = new();
    public RspFieldRule ServiceSubCategory { get; set; } = new();
    public RspFieldRule MemberDiscount { get; set; } = new();
    public RspFieldRule VehicleType { get; set; } = new();
}

public class RspFieldRule
{
    public bool Required { get; set; }
}
