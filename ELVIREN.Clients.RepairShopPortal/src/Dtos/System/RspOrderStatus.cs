namespace ELVIREN.Clients.RepairShopPortal.Dtos.System;

/// <summary>
/// The status of a portal order, such as "Inbound", "In Progress" or "Completed".
/// </summary>
public class RspOrderStatus
{
    public string? Status { get; set; }
}
