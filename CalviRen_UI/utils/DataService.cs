/*
 * Loads the cable tray product catalogue from one of three sources: a JSON file next to the add-in
 * assembly, a GraphQL products endpoint, or GalnerelService. Each loader builds a fresh product
 * model and fills its Collection. Only on success does it publish the model to
 * Config.ProductModel. On any failure the loader logs and throws a new generic exception without
 * the original one, and Config.ProductModel keeps whatever value it held before.
 */
using System;
using System.IO;
using System.Reflection;
using CalviRen;
using CalviRen.auth;
using CalviRen.graphql;
using CalviRen.http;
using CalviRen.garsatroProductModel;
using TalteNex.Basics.logger;

namespace CalviRen_UI.utils {
    public abstract class DataService
    {
        public void LoadDataFromJsonFile() {
            ICableTrayProductModel productModel = new CableTrayProductModel();
            try {
                // GARSATRO Product Data
                string productDataFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PathReferences.PRODUCT_DATA);
                productModel.Collection = productModel.LoadCableTrayProductCollectionFromJsonFile(productDataFile);
            }
            catch (Exception) {
                // Log error
                LogHelper.LogError("DataService", "LoadDataFromTableStorage", "Data invalid. Cannot load GALNEREL UI.");
                // Output information
                throw new Exception("Data invalid. Cannot load GALNEREL UI.");
            }
            // save globally in app setup
            Config.ProductModel = productModel;
        }

        public void LoadDataFromProductsAPI() {
            ICableTrayProductModel productModel = new CableTrayProductModel();
            try {
                // GARSATRO Product Data
                string uri = "http://localhost:3010/graphql";
                // The query asks for exactly these product fields, so fields left out here reach
                // the collection only in whatever default state the collection creator gives them.
                var query = @"query={products{cableManagement{getAllGALNERELProducts{productCategory productType company article material materialDescription height width maxLength thickness crossSectionArea distributedLoadControlCable DistributedLoadPowerCable maximumLoad weight imageURL dataSheetURL}}}}";

                GraphQLQuery gqlQuery = new GraphQLQuery(query);

                CableTrayProductCollectionCreator collectionCreator = new CableTrayProductCollectionCreator();
                productModel.Collection = collectionCreator.LoadCableTrayProductCollectionFromProductAPI(uri, gqlQuery);
            } catch (Exception) {
                // Log error
                LogHelper.LogError("DataService", "LoadDataFromTableStorage", "Data invalid. Cannot load GALNEREL UI.");
                // Output information
                throw new Exception("Data invalid. Cannot load GALNEREL UI.");
            }
            // save globally in app setup
            Config.ProductModel = productModel;
        }

        /// <summary>
        /// Failures surface through the returned Task, so callers must await it to see the
        /// exception.
        /// </summary>
        public async static System.Threading.Tasks.Task LoadDataFromTableStorage() {
            ICableTrayProductModel productModel = new CableTrayProductModel();
            try {
                // GARSATRO Product Data
                productModel.Collection = await GalnerelService.FetchGARSATROProductData();
            }
            catch (Exception) {
                // Log error
                LogHelper.LogError("DataService", "LoadDataFromTableStorage", "Data invalid. Cannot load GALNEREL UI.");
                // Output information
                throw new Exception("Data invalid. Cannot load GALNEREL UI.");
            }
            // save globally in app setup
            Config.ProductModel = productModel;
        }
    }
}
