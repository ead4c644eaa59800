/*
 * Obtains a bearer token with the client-credentials grant by posting the configured client id,
 * secret and scopes as JSON to the token route under the API host. M2M.AuthConfig is the shared
 * configuration that Auth checks before requesting tokens; AccessTokenDto receives the token
 * response.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TalteNex.Basics.logger;
using System.Net.Http.Headers;
using System.Text;
using TalteNex.Basics.exceptions;
using TalteNex.Basics.dtos;

namespace TalteNex.Basics.auth
{
  public abstract class M2M
  {
    public static AuthConfig AuthConfig { get; set; }

    public static async Task<AccessTokenDto> GetBearerToken(AuthConfig config) {
      using (var client = new HttpClient()) {
        // ApiHost is joined by plain concatenation, so a trailing slash on it gives a doubled
        // slash in the path.
        Uri uri = new Uri(config.ApiHost + "/identity/oauth/token");

        var credentials = new {
          grant_type = "client_credentials",
          client_id = config.ClientId,
          client_secret = config.ClientSecret,
          scope = config.Scopes
        };

        string jsonCredentials = JsonConvert.SerializeObject(credentials);

        HttpContent payload = new StringContent(jsonCredentials, Encoding.UTF8, "application/json");

        try {
          var response = await client.PostAsync(uri, payload);
          string result = await response.Content.ReadAsStringAsync();
          // The status code is not checked and any body is deserialized, so a reply without
          // access_token yields a DTO whose token is null.
          return JsonConvert.DeserializeObject<AccessTokenDto>(result);
        } catch (Exception ex) {
          LogHelper.LogError("M2M", "GetBearerToken", ex.Message);
          // Network and parse failures are logged and returned as a null token, which
          // AddAuthorizationHeader turns into a 401 ServerException.
          return null;
        }
      }
    }
  }

  public class AuthConfig
  {
    public string ApiHost { get; set; }
    public string BaseRoute { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string Scopes { get; set; }
    public string Vault { get; set; }

    public AuthConfig(string apiHost, string baseRoute, string clientId, string clientSecret, string scopes, string vault) {
      ApiHost = apiHost;
      BaseRoute = baseRoute;
      ClientId = clientId;
      ClientSecret = clientSecret;
      Scopes = scopes;
      Vault = vault;
      // The client secret and scopes are left out of this log line.
      LogHelper.LogInfo("AuthConfig", "AuthConfig", "AuthConfig set:\nApiHost: " + ApiHost + "\nBaseRoute: " + BaseRoute + "\nClientId: " + ClientId + "\nVault: " + Vault);
    }
  }

  public class AccessTokenDto
  {
    public string access_token { get; set; }
    public string token_type { get; set; }
  }
}
