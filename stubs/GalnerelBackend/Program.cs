// Stand-in for the GALNEREL backend (identity, product data, GraphQL, Revit files) for local development.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalnerelBackend
{
    internal static class Program
    {
        private const string FILES_METADATA = "galnerel/revit-files/metadata/";
        private const string FILES_SYNC = "galnerel/revit-files/sync/";
        private const string FILES_DOWNLOAD = "galnerel/revit-files/download/";

        private static string prefix, dataFolder, clientId, clientSecret;

        // access token -> granted scopes
        private static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: mono GalnerelBackend.exe <port> <dataFolder> <clientId> <clientSecret>");
                return 1;
            }

            prefix = $"http://127.0.0.1:{args[0]}/";
            dataFolder = Path.GetFullPath(args[1]);
            clientId = args[2];
            clientSecret = args[3];

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Prefixes.Add($"http://localhost:{args[0]}/");
            listener.Start();
            Console.WriteLine($"GALNEREL backend stand-in listening on {prefix}");
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                Route(context, context.Request, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/'));
            }
            catch (Exception e)
            {
                try
                {
                    Error(context, e is JsonException || e is FormatException || e is ArgumentException ? 400 : 500, e.Message);
                }
                catch (Exception)
                {
                    // the client has gone
                }
            }
        }

        private static void Route(HttpListenerContext context, HttpListenerRequest request, string path)
        {
            string method = request.HttpMethod;

            if (method == "POST" && path == "identity/oauth/token")
            {
                JObject credentials = JObject.Parse(ReadBody(request));
                if ((string)credentials["client_id"] != clientId || (string)credentials["client_secret"] != clientSecret)
                {
                    Error(context, 401, "Invalid client credentials");
                    return;
                }

                string token = Guid.NewGuid().ToString("N");
                tokens[token] = (string)credentials["scope"] ?? "";
                Send(context, 200, new JObject { ["access_token"] = token, ["token_type"] = "Bearer" });
                return;
            }

            if (method == "GET" && path == "graphql")
            {
                Send(context, 200, new JObject { ["data"] = GraphQL(request.QueryString["query"] ?? "") });
                return;
            }

            // a signed URL carries its token in the query
            string authorization = request.Headers["Authorization"] ?? "";
            string accessToken = path.StartsWith(FILES_DOWNLOAD) ? request.QueryString["token"]
                : authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
            if (accessToken == null || !tokens.TryGetValue(accessToken, out string scopes))
            {
                Error(context, 401, "Unauthorized");
                return;
            }

            if (method == "GET" && path == "identity/auth/account")
            {
                Send(context, 200, new JObject
                {
                    ["id"] = 0,
                    ["firstName"] = clientId,
                    ["lastName"] = "",
                    ["email"] = null,
                    ["roles"] = new JArray(scopes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                });
            }
            else if (method == "GET" && path == "galnerel/product-data")
            {
                Send(context, 200, new JObject { ["products"] = new JArray(ReadProducts().Select(p => p["product"])) });
            }
            else if (method == "GET" && path == "galnerel/product-data/timestamps")
            {
                Send(context, 200, new JArray(ReadProducts().Select(p => new JObject { ["article"] = p["product"]?["article"], ["timestamp"] = p["lastModification"] })));
            }
            else if (method == "GET" && path.StartsWith(FILES_METADATA))
            {
                string directory = path.Substring(FILES_METADATA.Length);
                Send(context, 200, new JArray(ListFiles(directory).Select(f => FileMetaData(directory, f.Key, null))));
            }
            else if (method == "POST" && path.StartsWith(FILES_SYNC))
            {
                string directory = path.Substring(FILES_SYNC.Length);
                Dictionary<string, string> remote = ListFiles(directory);

                // local names begin with the synced folder's own name, e.g. "GARSATRO\RB 60.rfa"
                Dictionary<string, DateTime> local = new Dictionary<string, DateTime>();
                foreach (JToken file in JObject.Parse(ReadBody(request))["localFiles"] as JArray ?? new JArray())
                {
                    string name = ((string)file["name"]).Replace('\\', '/');
                    local[name.Substring(name.IndexOf('/') + 1)] = ((DateTime)file["lastModified"]).ToUniversalTime();
                }

                Send(context, 200, new JObject
                {
                    ["filesToDownload"] = new JArray(remote
                        .Where(f => !local.ContainsKey(f.Key) || File.GetLastWriteTimeUtc(f.Value) > local[f.Key])
                        .Select(f => FileMetaData(directory, f.Key, accessToken))),
                    ["deletedFiles"] = new JArray(local.Keys.Where(name => !remote.ContainsKey(name)).Select(name => new JObject { ["name"] = name }))
                });
            }
            else if (method == "GET" && path.StartsWith(FILES_DOWNLOAD) && File.Exists(FilesPath(path.Substring(FILES_DOWNLOAD.Length))))
            {
                byte[] bytes = File.ReadAllBytes(FilesPath(path.Substring(FILES_DOWNLOAD.Length)));
                context.Response.ContentType = "application/octet-stream";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            else
            {
                Error(context, 404, $"Cannot {method} /{path}");
            }
        }

        // products.json: [{"lastModification": "...", "product": {CableTrayProduct fields}}]
        private static JArray ReadProducts()
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(dataFolder, "products.json")));
        }

        // path below <data>/files; names relative to directory, with '/' -> full path
        private static Dictionary<string, string> ListFiles(string directory)
        {
            string root = FilesPath(directory);
            if (!Directory.Exists(root))
                return new Dictionary<string, string>();

            return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .ToDictionary(f => f.Substring(root.TrimEnd(Path.DirectorySeparatorChar).Length + 1).Replace('\\', '/'), f => f);
        }

        private static string FilesPath(string relativePath)
        {
            string files = Path.Combine(dataFolder, "files");
            string path = Path.GetFullPath(Path.Combine(files, relativePath));
            if (!path.StartsWith(files + Path.DirectorySeparatorChar))
                throw new ArgumentException("Path outside the files folder: " + relativePath);

            return path;
        }

        private static JObject FileMetaData(string directory, string name, string accessToken)
        {
            string file = FilesPath(directory + "/" + name);
            string url = prefix + FILES_DOWNLOAD + string.Join("/", (directory + "/" + name).Split('/').Select(Uri.EscapeDataString));
            return new JObject
            {
                ["name"] = name,
                ["lastModified"] = File.GetLastWriteTimeUtc(file),
                ["createdOn"] = File.GetCreationTimeUtc(file),
                ["signedUrl"] = accessToken == null ? null : url + "?token=" + accessToken
            };
        }

        // Answers {products{cableManagement{getAllGALNERELProducts{<fields>}}}} from products.json, with just the fields asked
        // (matched case-insensitively), null where the data lacks one.
        private static JToken GraphQL(string query)
        {
            List<string> tokens = Regex.Matches(query, @"[{}]|[_A-Za-z][_0-9A-Za-z]*").Cast<Match>().Select(m => m.Value).ToList();
            int index = tokens.IndexOf("{");
            if (index < 0)
                throw new FormatException("GraphQL query without selection set");

            JObject root = new JObject
            {
                ["products"] = new JObject
                {
                    ["cableManagement"] = new JObject { ["getAllGALNERELProducts"] = new JArray(ReadProducts().Select(p => p["product"])) }
                }
            };
            return Select(root, ReadSelectionSet(tokens, ref index));
        }

        // selection set as {"field": null, "object": {...}}
        private static JObject ReadSelectionSet(List<string> tokens, ref int index)
        {
            JObject selection = new JObject();
            for (index++; tokens[index] != "}"; )
            {
                string field = tokens[index++];
                selection[field] = tokens[index] == "{" ? ReadSelectionSet(tokens, ref index) : null;
            }
            index++;
            return selection;
        }

        private static JToken Select(JToken data, JObject selection)
        {
            if (data is JArray items)
                return new JArray(items.Select(item => Select(item, selection)));
            if (!(data is JObject obj))
                return JValue.CreateNull();

            JObject result = new JObject();
            foreach (JProperty field in selection.Properties())
            {
                JToken value = obj.GetValue(field.Name, StringComparison.OrdinalIgnoreCase);
                result[field.Name] = value == null || value.Type == JTokenType.Null ? JValue.CreateNull()
                    : field.Value is JObject subSelection ? Select(value, subSelection) : value.DeepClone();
            }
            return result;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static void Error(HttpListenerContext context, int status, string message)
        {
            Send(context, status, new JObject { ["statusCode"] = status, ["message"] = message });
        }

        private static void Send(HttpListenerContext context, int status, JToken body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
