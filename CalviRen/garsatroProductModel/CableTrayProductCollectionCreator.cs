/*
 * Builds product collections in three ways: as a shallow copy of an existing collection, from a
 * JSON file, or from a GraphQL response once GraphQLConnector has extracted its JSON. The model
 * delegates loading here, and the filter uses the copy so that the caller's list is never shrunk.
 */
using CalviRen.graphql;
using Newtonsoft.Json;
using System.IO;

namespace CalviRen.garsatroProductModel
{
    public class CableTrayProductCollectionCreator
    {
        public CableTrayProductCollectionCreator()
        {
        }

        public CableTrayProductCollection CreateNewCollection(CableTrayProductCollection collection)
        {
            CableTrayProductCollection newColl = new CableTrayProductCollection();
            // The copy gets a new list but holds the same CableTrayProduct objects. Removing items
            // from the copy leaves the original list intact, while edits to a product show up in
            // both.
            newColl.Products = new System.Collections.Generic.List<CableTrayProduct>(collection.Products);
            return newColl;
        }

        public CableTrayProductCollection LoadCableTrayProductCollectionFromJsonFile(string jsonFile)
        {
            string jsonContent = File.ReadAllText(jsonFile);
            CableTrayProductCollection dataCollection = JsonConvert.DeserializeObject<CableTrayProductCollection>(jsonContent);
            return dataCollection;
        }

        public CableTrayProductCollection LoadCableTrayProductCollectionFromProductAPI(string url, GraphQLQuery query)
        {
            string response = GraphQLConnector.SendGraphQLRequest(url, query);
            string json = GraphQLConnector.parse(response);
            CableTrayProductCollection dataCollection = JsonConvert.DeserializeObject<CableTrayProductCollection>(json);
            return dataCollection;
        }
    }

}
