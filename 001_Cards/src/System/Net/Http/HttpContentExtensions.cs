/*
 * JSON helpers for HttpClient built on Json.NET: read response content as a string and deserialize
 * it to T, or serialize a value and POST it.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading.Tasks;

namespace System.Net.Http
{
    public static class HttpContentExtensions
    {
        public static async Task<T> ReadAsAsync<T>(this HttpContent content)
        {
            var stringContents = await content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(stringContents);
        }

        public static async Task<HttpResponseMessage> PostAsJsonAsync<T>(this HttpClient client, Uri requestUri, T value)
        {
            // The body is sent as UTF-8 with a Content-Type of application/json; charset=utf-8.
            StringContent content = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
            return await client.PostAsync(requestUri, content);
        }
    }
}
