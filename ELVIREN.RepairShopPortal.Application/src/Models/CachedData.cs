using ELVIREN.Clients.RepairShopPortal.Dtos.Category;

namespace ELVIREN.RepairShopPortal.Application.Models
{
    /// <summary>
    /// What one sync scope keeps between orders: the field-name aliases and the portal's
    /// categories, fetched once.
    /// </summary>
    public class CachedData(RspFieldMappingResponse[] fieldMappings)
    {
        public RspFieldMappingResponse[] FieldMappings { get; } = fieldMappings;

        public List<RspCategoriesResponse>? Categories { get; set; }

        public bool IsEmptyCategories => Categories == null || Categories.Count == 0;

        /// <summary>
        /// The category whose label, value or display name is the name, ignoring case.
        /// </summary>
        public RspCategoriesResponse? GetCategory(string name)
            => Categories?.FirstOrDefault(c => IsNamed(name, c.Label, c.Value, c.DisplayName));

        /// <summary>
        /// The child of the category whose label, value or display name is the name, ignoring case;
        /// null without a category.
        /// </summary>
        public RspCategoriesChildResponse? GetSubCategory(RspCategoriesResponse? category, string name)
            => category?.Children?.FirstOrDefault(c => IsNamed(name, c.Label, c.Value, c.DisplayName));

        private static bool IsNamed(string name, params string[] names)
            => names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    }
}
