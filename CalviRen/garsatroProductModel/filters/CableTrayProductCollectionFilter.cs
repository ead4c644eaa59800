/*
 * Keeps a private copy of a product collection and produces filtered copies of it on request. Each
 * filter property is inactive at its default, which is null for text and 0 for numbers.
 * ReturnFilteredCollection starts from a fresh copy of the source and narrows it by each active
 * filter in turn, so the filters combine with AND. CountAppliedFilters and ResetFilters use the
 * same defaults to report and clear the active set.
 */
using System;

namespace CalviRen.garsatroProductModel.filters
{
    public class CableTrayProductCollectionFilter : ICableTrayProductFilter
    {
        private CableTrayProductCollection _collection;
        private CableTrayProductCollection _filteredCollection;
        private CableTrayProductCollectionCreator _collectionCreator;
        /// <summary>
        /// This property is write-only. Any collection assigned here is replaced on the next
        /// ReturnFilteredCollection call.
        /// </summary>
        public CableTrayProductCollection FilteredCollection { set => _filteredCollection = value; }
        public string ProductCategoryFilter { get; set; }
        public string ProductTypeFilter { get; set; }
        public string ProductMaterialFilter { get; set; }
        /// <summary>
        /// The three load thresholds require the product value to be strictly greater than the
        /// threshold, not equal to it.
        /// </summary>
        public double ProductMaximumLoadFilter { get; set; }
        public double ProductLoadControlCableFilter { get; set; }
        /// <summary>
        /// This threshold is compared against each product's distributedLoadPowerCable.
        /// </summary>
        public double ProductLoadLineCableFilter { get; set; }
        public int ProductWidthFilter { get; set; }
        public int ProductHeightFilter { get; set; }

        public CableTrayProductCollectionFilter(CableTrayProductCollection collection)
        {
            _collectionCreator = new CableTrayProductCollectionCreator();
            // Both fields start as separate copies, so filtering never shrinks the list the caller
            // passed in.
            _collection = _collectionCreator.CreateNewCollection(collection);
            _filteredCollection = _collectionCreator.CreateNewCollection(collection);    
        }

        /// <summary>
        /// Here a new filtered collection is created. Filters filter the collection by their predicate.
        /// </summary>
        /// <returns></returns>
        public CableTrayProductCollection ReturnFilteredCollection()
        {
            _filteredCollection = _collectionCreator.CreateNewCollection(_collection);
            if (CountAppliedFilters() == 0) return _filteredCollection;
            else
            {
                // Text filters compare with ==, so matching is exact and case-sensitive. An empty
                // string still counts as set and matches only products whose value is also empty.
                if (ProductCategoryFilter != null) FilterByProperty(_filteredCollection, product => product.productCategory == ProductCategoryFilter);

                if (ProductTypeFilter != null) FilterByProperty(_filteredCollection, product => product.productType == ProductTypeFilter);

                if (ProductMaterialFilter != null) FilterByProperty(_filteredCollection, product => product.material == ProductMaterialFilter);

                // Only positive numbers filter here. A negative value is counted by
                // CountAppliedFilters but skipped in this method, so with only such values set the
                // full copy comes back.
                if (ProductHeightFilter > 0) FilterByProperty(_filteredCollection, product => product.height == ProductHeightFilter);

                if (ProductWidthFilter > 0) FilterByProperty(_filteredCollection, product => product.width == ProductWidthFilter);

                if (ProductMaximumLoadFilter > 0) FilterByProperty(_filteredCollection, product => product.maximumLoad > ProductMaximumLoadFilter);

                if (ProductLoadControlCableFilter > 0) FilterByProperty(_filteredCollection, product => product.distributedLoadControlCable > ProductLoadControlCableFilter);

                if (ProductLoadLineCableFilter > 0) FilterByProperty(_filteredCollection, product => product.distributedLoadPowerCable > ProductLoadLineCableFilter);

                return _filteredCollection;
            }
        }

        private static void FilterByProperty(CableTrayProductCollection filteredCollection, Predicate<CableTrayProduct> predicate)
        {
            // FindAll builds a new list and the reference is swapped in, so each filter narrows
            // the result of the one before it.
            filteredCollection.Products = filteredCollection.Products.FindAll(predicate);
        }

        public int CountAppliedFilters()
        {
            int count = 0;
            if (ProductCategoryFilter != null) count++;
            if (ProductTypeFilter != null) count++;
            if (ProductMaterialFilter != null) count++;
            // Numeric filters count whenever they are non-zero, negatives included.
            if (ProductHeightFilter != 0) count++;
            if (ProductWidthFilter != 0) count++;
            if (ProductMaximumLoadFilter != 0) count++;
            if (ProductLoadControlCableFilter != 0) count++;
            if (ProductLoadLineCableFilter != 0) count++;
            return count;
        }

        public void ResetFilters()
        {
            ProductCategoryFilter = null;
            ProductTypeFilter = null;
            ProductMaterialFilter = null;
            ProductHeightFilter = 0;
            ProductWidthFilter = 0;
            ProductMaximumLoadFilter = 0;
            ProductLoadControlCableFilter = 0;
            ProductLoadLineCableFilter = 0;
        }
    }
}
