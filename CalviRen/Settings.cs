/*
 * Holds the API host, client credentials and scopes; Config.Setup passes them into M2M.AuthConfig.
 */
namespace CalviRen
{
    public class Settings
    {
        public string ApiHost { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Scopes { get; set; }
    }
}
