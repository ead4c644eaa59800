/*
 * Sends a GraphQL query as an HTTP GET with the query in the URL and reshapes the JSON answer into
 * a {"Products": [...]} document. SendGraphQLRequest returns the raw response text. parse takes
 * the product array at the nested data path, drops null-valued fields and wraps the array again.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CalviRen.graphql
{
    public static class GraphQLConnector
    {
        public static string SendGraphQLRequest(string url, GraphQLQuery query)
        {
            // Only the text after the first '=' is percent-encoded. For "query={products{x}}" the
            // separator is 6, so "query=" stays as it is and the rest becomes
            // "%7Bproducts%7Bx%7D%7D". Without '=', IndexOf gives -1, the separator is 0 and the
            // whole string is escaped.
            int separator = query.Query.IndexOf('=') + 1;
            string queryString = query.Query.Substring(0, separator) + Uri.EscapeDataString(query.Query.Substring(separator));

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url + "?" + queryString);
            }
        }

        public static string parse(string response)
        {
            JObject answer = JObject.Parse(response);
            // A missing path or a non-array value throws. The message carries the answer's errors
            // field, or nothing if that field is absent.
            if (!(answer.SelectToken("data.products.cableManagement.getAllGALNERELProducts") is JArray products))
                throw new Exception("GraphQL answer without products: " + answer["errors"]);

            // fields without data are left out, so that they keep their defaults
            foreach (JProperty field in products.Children<JObject>().SelectMany(p => p.Properties()).ToList())
            {
                // The properties are copied into a list first, so removing them does not disturb
                // the enumeration.
                if (field.Value.Type == JTokenType.Null)
                    field.Remove();
            }

            // The array goes under a "Products" key, and the result is indented JSON text.
            return new JObject { ["Products"] = products }.ToString();
        }
    }
}
