/*
 * Holds the current product collection and hands it out only through a filter. Reading Collection
 * runs the filter. Assigning Collection builds a new filter around the new data, which drops any
 * filter values set before. The loading methods return new collections without storing them, so
 * callers must assign the result to Collection to make it visible.
 */
using CalviRen.graphql;
using Newtonsoft.Json;
using CalviRen.garsatroProductModel.filters;

namespace CalviRen.garsatroProductModel
{
    public class CableTrayProductModel : ICableTrayProductModel
    {
        private CableTrayProductCollection _collection;
        public CableTrayProductCollection Collection
        {
            // Each read returns a freshly filtered copy, so adding or removing items in the
            // returned list does not touch the stored data.
            get => ProductFilter.ReturnFilteredCollection(); 
            set
            {
                _collection = value;
                ProductFilter = new CableTrayProductCollectionFilter(_collection);
            }
        }
        public ICableTrayProductFilter ProductFilter { get; set; }

        public CableTrayProductModel()
        {
            _collection = new CableTrayProductCollection();
            ProductFilter = new CableTrayProductCollectionFilter(_collection);
        }

        public CableTrayProductCollection LoadCableTrayProductCollectionFromJsonFile(string jsonFile)
        {
            CableTrayProductCollectionCreator creator = new CableTrayProductCollectionCreator();
            return creator.LoadCableTrayProductCollectionFromJsonFile(jsonFile);
        }

        public CableTrayProductCollection LoadCableTrayProductCollectionFromProductAPI(string url, GraphQLQuery query)
        {
            CableTrayProductCollectionCreator creator = new CableTrayProductCollectionCreator();
            return creator.LoadCableTrayProductCollectionFromProductAPI(url, query);
        }
    }
}
