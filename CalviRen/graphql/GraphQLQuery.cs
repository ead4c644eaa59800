namespace CalviRen.graphql
{
    /// <summary>
    /// Holds the unescaped query; SendGraphQLRequest escapes everything after its first '='.
    /// </summary>
    public class GraphQLQuery
    {
        // e.g. "query={products{...}}", the query as a URL query string
        public string Query { get; }

        public GraphQLQuery(string query)
        {
            Query = query;
        }
    }
}
