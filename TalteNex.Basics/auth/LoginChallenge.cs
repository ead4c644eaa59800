using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using TalteNex.Basics.auth;
using TalteNex.Basics.http;
using TalteNex.Basics.io;
using TalteNex.Basics.tasks;

namespace VaultExtension.auth
{
    public abstract class LoginChallenge
    {
        #region Fields
        private static readonly string PathToLocalAccessToken =
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "auth.json");
        private static PeriodicTask PeriodicChallengeVerification;
        private static ChallengeResponse Challenge;
        private static AccessTokenDto LoginChallengeToken;
        #endregion
    
        #region Static Methods
        public static AccessTokenDto GetAccessTokenFromLocalFile()
        {
#if DEBUG
            if (!File.Exists(PathToLocalAccessToken)) return null;
            LoginChallengeToken = JsonIO.ReadJsonFile<AccessTokenDto>(PathToLocalAccessToken);
            return LoginChallengeToken;
#endif
            return null;
        }
        
        public static async Task SetAccessTokenFromLoginChallenge()
        {
            var response = await TalteNex.Basics.http.HttpBase.Post<object, ChallengeResponse>("identity/login-challenge/initiate", null, true, false);
            Challenge = response.Data;
            OpenBrowser(M2M.AuthConfig.ApiHost + Challenge.ChallengeUrl);
            await Task.Run(async () =>
            {
                PeriodicChallengeVerification = new PeriodicTask(TimeSpan.FromSeconds(5), VerifyChallenge);
                PeriodicChallengeVerification.Start();
            });
        }
        #endregion

        #region Methods

        private static void OpenBrowser(string url) {
            Process.Start(new ProcessStartInfo
            {
                FileName = @"C:\Program Files (x86)\Microsoft\Edge\Application\msedge.exe", // Use the full path
                Arguments = url,                                                           // Pass the URL as arguments
                UseShellExecute = true
            });
        }
        
        private static async Task VerifyChallenge()
        {
            try
            {
                var response = await HttpBase.Post<VerificationRequestDto, AccessTokenDto>("identity/login-challenge/" + Challenge.ChallengeId + "/verify", new VerificationRequestDto{ Secret = Challenge.ChallengeSecret }, true, false);
                LoginChallengeToken = response.Data;
            
                if (LoginChallengeToken == null) return;
                
                PeriodicChallengeVerification.Stop();
                if (LoginChallengeToken == null) return;

                JsonIO.WriteJsonFile(LoginChallengeToken, PathToLocalAccessToken);
                Auth.AccessToken = LoginChallengeToken;
            }
            catch (Exception) {}
        }
        #endregion

        #region Nested Types
        private class VerificationRequestDto
        {
            public string Secret { get; set; }
        }
    
        private class ChallengeResponse
        {
            public string ChallengeSecret { get; set; }
            public string ChallengeId { get; set; }
            public string ChallengeUrl { get; set; }
        }
        #endregion
    }
}
