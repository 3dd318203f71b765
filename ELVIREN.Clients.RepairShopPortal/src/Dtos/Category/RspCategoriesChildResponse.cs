/*
 * Child category entry that names its own and its parent's category ID.
 */
using System.Text.Json.Serialization;

namespace ELVIREN.Clients.RepairShopPortal.Dtos.Category;
public class RspCategoriesChildResponse
{
    public string Label { get; set; }
    public string Value { get; set; }
    public string CatID { get; set; }
    public string ParentCatID { get; set; }
    public string Id { get; set; }

    /// <summary>
    /// Display text built from both fields, e.g. Label "Brakes" and Value "12" give "Brakes (12)";
    /// JsonIgnore keeps it out of serialized JSON.
    /// </summary>
    [JsonIgnore] public string DisplayName => $"{Label} ({Value})";
}
