// Example of TalteNex.Basics: a bearer token through M2M, then a protected route and an unknown one through HttpBase.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalteNex.Basics.auth;
using TalteNex.Basics.http;

namespace BasicsExample
{
    public static class Program
    {
        // Usage: BasicsExample.exe <apiHost> <clientId> <clientSecret>
        public static async Task Main(string[] args)
        {
            M2M.AuthConfig = new AuthConfig(args[0], null, args[1], args[2], "galnerel_product_data_read", null);

            AccessTokenDto token = await M2M.GetBearerToken(M2M.AuthConfig);
            Console.WriteLine($"Token: {token?.token_type} {(token?.access_token == null ? "refused" : "received")}");

            HttpResponse<object> answer = await HttpBase.Get<object>("galnerel/product-data/timestamps");
            Console.WriteLine($"GET galnerel/product-data/timestamps: {answer.StatusCode} {answer.Message}\n{JsonConvert.SerializeObject(answer.Data, Formatting.Indented)}");

            HttpResponse<object> error = await HttpBase.Get<object>("galnerel/no-such-route");
            Console.WriteLine($"GET galnerel/no-such-route: {error.StatusCode} {error.Message}");
        }
    }
}
