/*
 * Top-level category, with its child categories nested in Children.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ELVIREN.Clients.RepairShopPortal.Dtos.Category;
public class RspCategoriesResponse
{
    public string Id { get; set; }
    public string Label { get; set; }
    public string Value { get; set; }
    public string CatID { get; set; }
    public int V { get; set; }
    /// <summary>
    /// Null unless set, so callers must check it before iterating.
    /// </summary>
    public List<RspCategoriesChildResponse> Children { get; set; }

    /// <summary>
    /// Display text built as "Label (Value)" and left out of JSON by JsonIgnore.
    /// </summary>
    [JsonIgnore] public string DisplayName => $"{Label} ({Value})";
}
