/*
 * Contract for filtering products by category, type, material, loads and dimensions. Main writes
 * null for unselected texts and 0 for empty or unparsable numbers, and calls ResetFilters to clear
 * every filter.
 */
namespace CalviRen.garsatroProductModel.filters
{
    public interface ICableTrayProductFilter
    {
        string ProductCategoryFilter { get; set; }
        string ProductTypeFilter { get; set; }
        string ProductMaterialFilter { get; set; }
        double ProductMaximumLoadFilter { get; set; }
        double ProductLoadControlCableFilter { get; set; }
        double ProductLoadLineCableFilter { get; set; }
        int ProductWidthFilter { get; set; }
        int ProductHeightFilter { get; set; }
        CableTrayProductCollection ReturnFilteredCollection();
        void ResetFilters();
    }
}
