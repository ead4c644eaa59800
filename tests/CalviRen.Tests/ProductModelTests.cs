/*
 * Checks the product model's two ways of loading and its filters. Products are read from a JSON
 * file and from a GraphQL endpoint served by the local Backend. Once that backend is disposed, the
 * same call is expected to throw. The filter test builds three products and, for each filter in
 * turn, resets it, sets it and reads back the articles that remain, in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalviRen.garsatroProductModel;
using CalviRen.garsatroProductModel.filters;
using CalviRen.graphql;
using Xunit;

namespace CalviRen.Tests
{
    public class ProductModelTests
    {
        // as DataService.LoadDataFromProductsAPI asks
        private const string QUERY = @"query={products{cableManagement{getAllGALNERELProducts{productCategory productType company article material materialDescription height width maxLength thickness crossSectionArea distributedLoadControlCable DistributedLoadPowerCable maximumLoad weight imageURL dataSheetURL}}}}";

        [Fact]
        public void Loads_the_products_from_a_json_file_and_from_the_product_api()
        {
            string file = Path.Combine(AddIn.NewFolder(), "ProductData.json");
            // Fields a product does not give, as for RL 110, keep their defaults. manufacturer is
            // read from the file even though the API query does not request it.
            File.WriteAllText(file, "{\"Products\": [{\"article\": \"RL 60\", \"width\": 100, \"maximumLoad\": 5.5, \"manufacturer\": \"GARSATRO\"}, {\"article\": \"RL 110\"}]}");
            CableTrayProductCollection fromFile = new CableTrayProductModel().LoadCableTrayProductCollectionFromJsonFile(file);
            Assert.Equal(new[] { "RL 60", "RL 110" }, fromFile.Products.Select(p => p.article));
            Assert.Equal((100, 5.5, "GARSATRO"), (fromFile.Products[0].width, fromFile.Products[0].maximumLoad, fromFile.Products[0].manufacturer));

            // Declared outside the using block, so the same URL can be called again once the
            // backend is gone.
            string uri;
            using (Backend backend = new Backend())
            {
                backend.SetProducts(("RL 60", 100, DateTime.UtcNow), ("RL 110", 200, DateTime.UtcNow));
                uri = backend.Url + "/graphql";
                CableTrayProductCollection fromApi = new CableTrayProductModel().LoadCableTrayProductCollectionFromProductAPI(uri, new GraphQLQuery(QUERY));

                Assert.Equal(new[] { "RL 60", "RL 110" }, fromApi.Products.Select(p => p.article));
                CableTrayProduct p1 = fromApi.Products[1];
                // Everything apart from article and width comes from the backend's own product
                // data.
                Assert.Equal(("Cable ladder", "RB 60", "S", 60, 200, 3000.0), (p1.productCategory, p1.productType, p1.material, p1.height, p1.width, p1.maxLength));
                Assert.Equal((1.5, 50.0, 1.2, 2.4, 5.0, 2.0), (p1.thickness, p1.crossSectionArea, p1.distributedLoadControlCable, p1.distributedLoadPowerCable, p1.maximumLoad, p1.weight));
                Assert.Equal("https://img.example/RL 110.png", p1.imageURL);
                Assert.Null(p1.manufacturer); // not asked for
                Assert.Null(p1.productDescription);
                Assert.Null(p1.dataSheetURL); // asked for, but the backend has none
            }

            // With the backend disposed nothing answers at the URL, and loading throws rather than
            // returning an empty collection.
            Assert.ThrowsAny<Exception>(() => new CableTrayProductModel().LoadCableTrayProductCollectionFromProductAPI(uri, new GraphQLQuery(QUERY)));
        }

        [Fact]
        public void Filters_narrow_the_collection_and_reset_restores_it()
        {
            // A local factory, so each product reads as one line of values.
            CableTrayProduct Product(string article, string category, string type, string material, int height, int width, double load, double control, double power) =>
                new CableTrayProduct { article = article, productCategory = category, productType = type, material = material, height = height, width = width, maximumLoad = load, distributedLoadControlCable = control, distributedLoadPowerCable = power };
            CableTrayProductModel model = new CableTrayProductModel
            {
                Collection = new CableTrayProductCollection
                {
                    Products = new List<CableTrayProduct>
                    {
                        Product("A", "Cable ladder", "RB 60", "S", 60, 100, 5, 1.2, 2.4),
                        Product("B", "Cable tray", "KR 60", "S", 60, 200, 10, 2, 3),
                        Product("C", "Cable ladder", "RB 110", "F", 110, 200, 15, 3, 4),
                    }
                }
            };
            // The filter is taken once. It narrows model.Collection.Products in place, and
            // ResetFilters brings back the full list.
            ICableTrayProductFilter filter = model.ProductFilter;

            void Check(Action<ICableTrayProductFilter> set, string expected)
            {
                // Resetting first makes every case start from all three products, so filters set
                // earlier do not add up.
                filter.ResetFilters();
                set(filter);
                // Articles are joined in order, so "AC" means A and C remain.
                Assert.Equal(expected, string.Concat(model.Collection.Products.Select(p => p.article)));
            }

            Check(f => f.ProductCategoryFilter = "Cable ladder", "AC");
            Check(f => f.ProductTypeFilter = "RB 60", "A");
            Check(f => f.ProductMaterialFilter = "F", "C");
            // Height and width match on equal values: 60 keeps A and B, and 200 keeps B and C.
            Check(f => f.ProductHeightFilter = 60, "AB");
            Check(f => f.ProductWidthFilter = 200, "BC");
            Check(f => f.ProductMaximumLoadFilter = 10, "C"); // greater than
            // A has exactly 1.2 and is dropped, so this limit is strict as well. With 3 for power,
            // B, which has 3, is dropped too.
            Check(f => f.ProductLoadControlCableFilter = 1.2, "BC");
            Check(f => f.ProductLoadLineCableFilter = 3, "C");
            // Filters combine: the ladder category keeps A and C, and width 200 then leaves only
            // C.
            Check(f => { f.ProductCategoryFilter = "Cable ladder"; f.ProductWidthFilter = 200; }, "C");

            filter.ResetFilters();
            Assert.Equal("ABC", string.Concat(model.Collection.Products.Select(p => p.article)));
        }
    }
}
