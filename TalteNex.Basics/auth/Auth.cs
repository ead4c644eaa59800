/*
 * Keeps the access token and signed-in identity as static state shared by all callers, and needs
 * M2M.AuthConfig set first. AquireAccessToken fills AccessToken with a client-credentials token
 * or, under a login challenge, with a locally stored token that the account endpoint accepts.
 * AddAuthorizationHeader puts the token on an HttpClient. SetUserAccount polls the account
 * endpoint until an identity is stored.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TalteNex.Basics.exceptions;
using TalteNex.Basics.http;
using TalteNex.Basics.logger;
using TalteNex.Basics.tasks;
using TalteNex.Basics.dtos;
using VaultExtension.auth;

namespace TalteNex.Basics.auth
{
  public abstract class Auth
  {
    public static AccessTokenDto AccessToken { get; set; }
    public static IdentityDto UserAccount { get; set; }
    private static PeriodicTask RetrieveUserAccountTask { get; set; }

    public static async Task SetUserAccount() {
      // GetUserAccount runs on a five-second period and stops this task itself once a non-null
      // account comes back.
      RetrieveUserAccountTask = new PeriodicTask(TimeSpan.FromSeconds(5), GetUserAccount);
      RetrieveUserAccountTask.Start();
    }

    public static async Task AquireAccessToken(bool loginChallengeRequired = false)
    {
      if (M2M.AuthConfig == null) throw new VaultConnectionException("AuthConfig not yet set!");

      if (loginChallengeRequired) {
        AccessTokenDto localAccessToken = LoginChallenge.GetAccessTokenFromLocalFile();

        if (localAccessToken != null) {
          // The token is assigned before verification because VerifyAccessToken reads the static
          // AccessToken rather than taking a parameter.
          AccessToken = localAccessToken;
          bool validToken = await VerifyAccessToken(true);

          if (validToken)
            return;
        }

        // This is reached when there is no local token or it fails verification; the
        // client-credentials token is stored before the login challenge runs.
        AccessToken = await M2M.GetBearerToken(M2M.AuthConfig);
        await LoginChallenge.SetAccessTokenFromLoginChallenge();
        return;
      }
      
      AccessToken = await M2M.GetBearerToken(M2M.AuthConfig);
    }

    private static async Task GetUserAccount() {
      HttpResponse<IdentityDto> response = await HttpBase.Get<IdentityDto>("identity/auth/account", null, true, true);
      IdentityDto account = response.Data;

      if (account != null) {
        UserAccount = account;
        RetrieveUserAccountTask.Stop();
      }
    }

    private static async Task<bool> VerifyAccessToken(bool loginChallengeRequired = false) {
      if (AccessToken == null) return false;
      HttpResponse<IdentityDto> response = await HttpBase.Get<IdentityDto>("identity/auth/account", null, true, loginChallengeRequired);
      IdentityDto identity = response.Data;

      if (identity == null) return false;

      return true;
    }

    public static async Task AddAuthorizationHeader(HttpClient client, bool loginChallengeRequired = false) {
      if (M2M.AuthConfig == null) throw new VaultConnectionException("AuthConfig not yet set!");

      // Without a login challenge, a fresh client-credentials token is requested on every call;
      // with one, whatever AccessToken already holds is used.
      if (!loginChallengeRequired) {
        await AquireAccessToken();
      }

      if (AccessToken == null) {
        LogHelper.LogError("HttpBase", "Get", "Failed to get bearer token");
        throw new ServerException(401, "Unauthorized");
      }

      // This sets the client's default header, so every later request on this client carries the
      // token.
      client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken.access_token);
    }
  }
}
