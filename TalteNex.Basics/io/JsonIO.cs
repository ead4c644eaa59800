/*
 * Wraps Newtonsoft.Json to read and write JSON files and strings. Both write paths produce
 * camelCase, indented output. Reading uses default settings, which still match camelCase keys
 * because Newtonsoft matches property names case-insensitively.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TalteNex.Basics.io
{
    public abstract class JsonIO
    {
        public static T ReadJsonFile<T>(string path)
        {
            var json = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static void WriteJsonFile<T>(T data, string path)
        {
            var contractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            };

            var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings
            {
                ContractResolver = contractResolver, Formatting = Formatting.Indented
            });
            File.WriteAllText(path, json);

        }

        /// <summary>
        /// OverrideSpecifiedNames also camel-cases names fixed by JsonProperty attributes, so
        /// request bodies use camelCase even for those names, whereas WriteJsonFile keeps them as
        /// written.
        /// </summary>
        public static string Stringify<T>(T data)
        {
            var contractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
                {
                    OverrideSpecifiedNames = true
                }
            };

            var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings
            {
                ContractResolver = contractResolver, Formatting = Formatting.Indented
            });

            return json;
        }

        public static T DeserializeObject<T>(string payload)
        {
            if (payload == null) return default;

            // A string target returns the raw text unparsed, so a JSON string body "\"abc\"" keeps
            // its quotes. A primitive such as int goes through Convert.ChangeType, which turns
            // "42" into 42 and throws on non-numeric text.
            if (typeof(T) == typeof(string))
            {
                return (T)(object)payload;
            }
            
            if (typeof(T).IsPrimitive)
            {
                return (T)Convert.ChangeType(payload, typeof(T));
            }

            return JsonConvert.DeserializeObject<T>(payload);
        }
    }
}
