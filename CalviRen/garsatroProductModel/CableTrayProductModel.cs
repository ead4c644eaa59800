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

        public CableTrayProductCollection LoadCableTrayProductCollectionFromJsonFile(string json)
        {
            CableTrayProductCollectionCreator creator = new CableTrayProductCollectionCreator();
            return creator.LoadCableTrayProductCollectionFromJsonFile(json);
        }

        public CableTrayProductCollection LoadCableTrayProductCollectionFromProductAPI(string curl, GraphQLQuery query)
        {
            CableTrayProductCollectionCreator creator = new CableTrayProductCollectionCreator();
            return creator.LoadCableTrayProductCollectionFromProductAPI(curl, query);
        }
    }
}
