using Newtonsoft.Json;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// JSON (Newtonsoft.Json) serialization of T; errors are thrown to the caller.
    /// </summary>
    public static class NewtonsoftUtil<T>
    {
        /// <summary>Object of a JSON text.</summary>
        public static T DeserializeObject(string json)
        {
            // JsonConvert.DefaultSettings, if the app sets them, also apply here. Malformed JSON
            // throws a JsonException to the caller.
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>Object of a JSON text, with settings.</summary>
        public static T DeserializeObject(string json, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        /// <summary>JSON text of an object.</summary>
        public static string SerializeObject(T obj)
        {
            // The output follows JsonConvert.DefaultSettings when the app sets them.
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>JSON text of an object, with settings.</summary>
        public static string SerializeObject(T obj, JsonSerializerSettings settings)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }
    }
}
