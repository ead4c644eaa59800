/*
 * Builds the absolute request URI by joining the configured ApiHost with an endpoint, and throws
 * VaultConnectionException (code 503) while no AuthConfig has been set.
 */
using System;
using System.Net.Http;
using TalteNex.Basics.dtos;
using TalteNex.Basics.exceptions;

namespace TalteNex.Basics.http
{
    public abstract class HttpUtils
    {
        public static Uri GetTargetUri(string endpoint)
        {
            if (auth.M2M.AuthConfig == null)
                throw new VaultConnectionException("AuthConfig not yet set!");
            
            var host = auth.M2M.AuthConfig.ApiHost ?? "";
            var path = host + "/" + endpoint;

            if (path.StartsWith("http://"))
            {
                // Doubled slashes after the scheme collapse, so a host ending in "/" joined with
                // "v1/x" yields a single slash between the two parts instead of "//".
                path = "http://" + path.Substring(7).Replace("//", "/");
            }
            else if (path.StartsWith("https://"))
            {
                path = "https://" + path.Substring(8).Replace("//", "/");
            }

            return new Uri(path);
        }
    }
}
