namespace ELVIREN.Clients.RepairShopPortal.Options;

/// <summary>
/// The portal's address and login, bound from the "Rsp" section.
/// </summary>
public class RepairShopPortalClientOptions
{
    public string BaseUrl { get; set; } = "";
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
}
