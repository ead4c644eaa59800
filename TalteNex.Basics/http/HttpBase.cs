/*
 * Wraps HttpClient for JSON calls to the backend set in auth.M2M.AuthConfig, with POST, multipart
 * file POST, PUT, GET and DELETE. Every method takes the same path: it builds the absolute URI
 * with HttpUtils.GetTargetUri, may add an authorization header through Auth, sends the request,
 * reads the body as text and turns it into an HttpResponse<R>. A body that contains the text
 * "statusCode" is read as the server's error envelope, and any other body is deserialized as R
 * through JsonIO. Exceptions thrown while sending or parsing become a response with status 500
 * instead of propagating.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TalteNex.Basics.auth;
using TalteNex.Basics.dtos;
using TalteNex.Basics.exceptions;
using TalteNex.Basics.io;
using TalteNex.Basics.logger;

namespace TalteNex.Basics.http
{
    public abstract class HttpBase
    {
        /// <summary>
        /// Sends dto as camelCase JSON through JsonIO.Stringify, or sends no body when dto is null.
        /// The URI and the authorization header are prepared before the try block, so a
        /// VaultConnectionException from GetTargetUri, or any exception from
        /// Auth.AddAuthorizationHeader, reaches the caller instead of becoming a 500 response.
        /// Passing isEndpointProtected false skips the header, and loginChallengeRequired is only
        /// passed on to Auth.
        /// </summary>
        public static async Task<HttpResponse<R>> Post<T, R>(string route, T dto = default, bool isEndpointProtected = true, bool loginChallengeRequired = false)
        {
            // Each call creates a new client and disposes it when the method returns, so no
            // headers carry over from one call to the next.
            using var client = new HttpClient();
            var uri = HttpUtils.GetTargetUri(route);
            if (isEndpointProtected)
            {
                await Auth.AddAuthorizationHeader(client, loginChallengeRequired);
            }

            try
            {
                HttpResponseMessage response;

                // For a non-nullable value type T this comparison is false, so a default int is
                // still serialized and sent as 0.
                if (dto == null)
                {
                    LogHelper.LogInfo("HttpBase", "Post<T, R>", $"{uri}");
                    response = await client.PostAsync(uri, null);
                }
                else
                {
                    var jsonDto = JsonIO.Stringify(dto);
                    HttpContent payload = new StringContent(jsonDto, System.Text.Encoding.UTF8, "application/json");
                    LogHelper.LogInfo("HttpBase", "Post<T, R>", $"{uri}, {payload}");
                    response = await client.PostAsync(uri, payload);
                }
                
                // The body is read as a string first so it can be checked for the error marker
                // before choosing the type to deserialize into.
                var content = await response.Content.ReadAsStringAsync();

                // The HTTP status of the response is not inspected, and failure is decided only by
                // this text check. For example, {"statusCode":404,"message":"Not found"} yields
                // StatusCode 404 with that message and Data cleared, while {"id":3} is
                // deserialized as R.
                if (content.Contains("statusCode"))
                {
                    var errorResponse = JsonIO.DeserializeObject<HttpResponse<R>>(content);
                    LogHelper.LogError("HttpBase", "Post", $"{errorResponse.StatusCode}: {errorResponse.Message}");
                    // Data is reset to default so callers can detect failure by testing Data, as
                    // LoginChallenge.VerifyChallenge does with its null check.
                    errorResponse.Data = default;
                    return errorResponse;
                }

                 // For R = string the raw body is returned unparsed, and for a primitive R it goes
                 // through Convert.ChangeType (see JsonIO.DeserializeObject).
                 var result = JsonIO.DeserializeObject<R>(content);
                // The status is set to 201 for every non-error body, whatever code the server
                // actually sent.
                return new HttpResponse<R>
                {
                    Data = result,
                    StatusCode = 201,
                    Message = "Success"
                };
            }
            catch (ServerException ex)
            {
                LogHelper.LogError("HttpBase", "Post", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {
                // Network errors, timeouts and JSON parse failures all end here as StatusCode 500
                // with the exception text as Message.
                LogHelper.LogError("HttpBase", "Post", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Uploads files as multipart/form-data under one form field named "files". Each part
        /// carries the file's own name and the single mediaType given, which is PDF by default,
        /// whatever the file really holds. A null dto or a null FilePaths sends a form with no
        /// files, and each file is read fully into memory before sending.
        /// </summary>
        public static async Task<HttpResponse<R>> PostFile<R>(string route, UploadFileDto dto = null, bool isEndpointProtected = true, bool loginChallengeRequired = false, string mediaType = "application/pdf")
        {
            using var client = new HttpClient();
            var uri = HttpUtils.GetTargetUri(route);
            if (isEndpointProtected)
            {
                await Auth.AddAuthorizationHeader(client, loginChallengeRequired);
            }

            try
            {
                var multipartContent = new MultipartFormDataContent();

                foreach (var filePath in dto?.FilePaths ?? new string[0])
                {
                    // A missing or unreadable path throws here, before any request is sent, and
                    // the handlers below turn that exception into a 500 response.
                    var fileBytes = System.IO.File.ReadAllBytes(filePath);
                    var fileContent = new ByteArrayContent(fileBytes);
                    fileContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(mediaType);
                    var fileName = System.IO.Path.GetFileName(filePath);
                    multipartContent.Add(fileContent, "files", fileName);
                }

                // documentState is added as a text/plain part only when it has text, so an empty
                // string is treated the same as a missing one.
                if (dto?.Payload != null && !string.IsNullOrEmpty(dto.Payload.DocumentState))
                {
                    var documentStateContent = new StringContent(dto.Payload.DocumentState, System.Text.Encoding.UTF8, "text/plain");
                    multipartContent.Add(documentStateContent, "documentState");
                }

                LogHelper.LogInfo("HttpBase", "PostFile<R>", $"{uri}, {multipartContent}");
                var response = await client.PostAsync(uri, multipartContent);
                
                var content = await response.Content.ReadAsStringAsync();

                if (content.Contains("statusCode"))
                {
                    var errorResponse = JsonIO.DeserializeObject<HttpResponse<R>>(content);
                    LogHelper.LogError("HttpBase", "PostFile", $"{errorResponse.StatusCode}: {errorResponse.Message}");
                    errorResponse.Data = default;
                    return errorResponse;
                }

                 var result = JsonIO.DeserializeObject<R>(content);
                // As in Post, any non-error body is reported with StatusCode 201.
                return new HttpResponse<R>
                {
                    Data = result,
                    StatusCode = 201,
                    Message = "Success"
                };
            }
            catch (ServerException ex)
            {
                // Errors from this method are logged under the DocumentQueueService tag, not
                // HttpBase, which matters when searching the log.
                LogHelper.LogError("DocumentQueueService", "PostFile", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {
                LogHelper.LogError("DocumentQueueService", "PostFile", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
        
        /// <summary>
        /// Follows the same flow as Post but sends a PUT. A null dto sends no body, and a non-error
        /// body is reported with StatusCode 200.
        /// </summary>
        public static async Task<HttpResponse<R>> Put<T, R>(string route, T dto = default, bool isEndpointProtected = true, bool loginChallengeRequired = false)
        {
            using var client = new HttpClient();
            var uri = HttpUtils.GetTargetUri(route);
            if (isEndpointProtected)
            {
                await Auth.AddAuthorizationHeader(client, loginChallengeRequired);
            }
            
            try
            {
                HttpResponseMessage response;
                
                if (dto == null)
                {
                    LogHelper.LogInfo("HttpBase", "Put<T, R>", $"{uri}");
                    response = await client.PutAsync(uri, null);
                }
                else
                {
                    var jsonDto = JsonIO.Stringify(dto);
                    HttpContent payload = new StringContent(jsonDto, System.Text.Encoding.UTF8, "application/json");
                    LogHelper.LogInfo("HttpBase", "Put<T, R>", $"{uri}, {payload}");
                    response = await client.PutAsync(uri, payload);
                }
                
                var content = await response.Content.ReadAsStringAsync();

                if (content.Contains("statusCode"))
                {
                    var errorResponse = JsonIO.DeserializeObject<HttpResponse<R>>(content);
                    LogHelper.LogError("HttpBase", "Put", $"{errorResponse.StatusCode}: {errorResponse.Message}");
                    errorResponse.Data = default;
                    return errorResponse;
                }

                 var result = JsonIO.DeserializeObject<R>(content);
                return new HttpResponse<R>
                {
                    Data = result,
                    StatusCode = 200,
                    Message = "Success"
                };
            }
            catch (ServerException ex)
            {
                LogHelper.LogError("HttpBase", "Put", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {
                LogHelper.LogError("HttpBase", "Put", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
        
        /// <summary>
        /// query is appended after a "?" exactly as given, so it must already be URL-encoded and
        /// must not begin with "?". For example, route "documents" with query "page=2&amp;size=10"
        /// requests {host}/documents?page=2&amp;size=10.
        /// </summary>
        public static async Task<HttpResponse<R>> Get<R>(string route, string query = null, bool isEndpointProtected = true, bool loginChallengeRequired = false)
        {
            using var client = new HttpClient();
            var uri = HttpUtils.GetTargetUri(route);
            if (isEndpointProtected)
            {
                await Auth.AddAuthorizationHeader(client, loginChallengeRequired);
            }

            try
            {
                var queryString = query == null ? $"{uri}" : $"{uri}?{query}";
                LogHelper.LogInfo("HttpBase", "Get<R>", queryString);
                var request = new HttpRequestMessage(HttpMethod.Get, queryString);
                var response = await client.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();

                if (content.Contains("statusCode"))
                {
                    var errorResponse = JsonIO.DeserializeObject<HttpResponse<R>>(content);
                    LogHelper.LogError("HttpBase", "Get", $"{errorResponse.StatusCode}: {errorResponse.Message}");
                    errorResponse.Data = default;
                    return errorResponse;
                }

                var result = JsonIO.DeserializeObject<R>(content);
                return new HttpResponse<R>
                {
                    Data = result,
                    StatusCode = 200,
                    Message = "Success"
                };
            }
            catch (ServerException ex)
            {
                LogHelper.LogError("HttpBase", "Get", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {
                LogHelper.LogError("HttpBase", "Get", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Unlike Get, a non-null query is appended as an extra path segment, not as a query
        /// string. For example, route "documents" with query "42" deletes {host}/documents/42.
        /// </summary>
        public static async Task<HttpResponse<R>> Delete<R>(string route, string query = null, bool isEndpointProtected = true, bool loginChallengeRequired = false)
        {
            using var client = new HttpClient();
            var uri = HttpUtils.GetTargetUri(route);
            if (isEndpointProtected)
            {
                await Auth.AddAuthorizationHeader(client, loginChallengeRequired);
            }

            try
            {
                HttpResponseMessage response;
                if (query == null)
                {
                    LogHelper.LogInfo("HttpBase", "Delete", $"{uri}");
                    response = await client.DeleteAsync(uri);
                }
                else
                {
                    LogHelper.LogInfo("HttpBase", "Delete", $"{uri}, {query}");
                    response = await client.DeleteAsync($"{uri}/{query}");   
                }

                var content = await response.Content.ReadAsStringAsync();

                if (content.Contains("statusCode"))
                {
                    var errorResponse = JsonIO.DeserializeObject<HttpResponse<R>>(content);
                    LogHelper.LogError("HttpBase", "Delete", $"{errorResponse.StatusCode}: {errorResponse.Message}");
                    errorResponse.Data = default;
                    return errorResponse;
                }

                var result = JsonIO.DeserializeObject<R>(content);
                return new HttpResponse<R>
                {
                    Data = result,
                    StatusCode = 200,
                    Message = "Success"
                };
            }
            catch (ServerException ex)
            {
                LogHelper.LogError("HttpBase", "Delete", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
            catch (Exception ex)
            {
                LogHelper.LogError("HttpBase", "Delete", ex.Message);
                return new HttpResponse<R>
                {
                    Data = default,
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
    }

    /// <summary>
    /// Shared result envelope. On success Data holds the deserialized body. On failure Data is
    /// default, and StatusCode and Message come either from the server's error JSON or from a
    /// caught exception, in which case the status is 500.
    /// </summary>
    public class HttpResponse<R>
    {
        public R Data { get; set; }
        
        public int StatusCode { get; set; }
        
        public string Message { get; set; }
    }
}
