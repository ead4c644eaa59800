/*
 * Contract for the product catalogue: its current collection, its filter, and loading a collection
 * from a JSON file.
 */
using CalviRen.garsatroProductModel.filters;

namespace CalviRen.garsatroProductModel
{
    public interface ICableTrayProductModel
    {
        CableTrayProductCollection Collection { get; set; }
        ICableTrayProductFilter ProductFilter { get; set; }
        CableTrayProductCollection LoadCableTrayProductCollectionFromJsonFile(string jsonFile);
    }
}
