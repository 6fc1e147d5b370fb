/*
 * Posts a body as JSON to a path under an API's base address and parses the JSON reply into the
 * requested type. The base address comes from an environment variable read once, when the wrapper
 * is constructed.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Wrapper
{
    public enum APIs
    {
        AzureWebApp
    }

    public class CommunicationWrapper
    {
        /// <summary>
        /// One client, shared by every wrapper instance.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();
        private readonly String baseAddress;

        // The base address of each API is read from the environment variable named after it,
        // for example AzureWebApp=http://127.0.0.1:5080.
        public CommunicationWrapper(APIs pApi)
        {
            baseAddress = Environment.GetEnvironmentVariable(pApi.ToString());
        }

        public async Task<T> PostAsync<T>(String pPath, object pBody)
        {
            var content = new StringContent(JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json");
            using (var response = await client.PostAsync(baseAddress.TrimEnd('/') + pPath, content))
            {
                // Any status outside 2xx throws HttpRequestException before the body is read.
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
