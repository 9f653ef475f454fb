/*
 * Makes a deep copy of an object by a Json.NET round trip, so the copy shares no references with
 * the source.
 */
using Newtonsoft.Json;

namespace Cards.Common.Helpers
{
    public static class JsonHelper
    {
        /// <summary>
        /// Auto writes type names where a runtime type differs from its declared type, so
        /// subclasses keep their type in the copy.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Auto};

        //This is highly inefficient but it works
        public static T DeepCopy<T>(T other)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(other, _jsonSettings),
                _jsonSettings);
        }
    }
}
