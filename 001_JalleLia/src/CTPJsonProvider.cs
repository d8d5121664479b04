/*
 * Supplies the ClickToPay API client with JSON conversion through Newtonsoft.Json.
 */
using Zaldetia.ClickToPay.Api.Client;
using Newtonsoft.Json;

namespace JalleLia
{
    internal class CTPJsonProvider : IJsonProvider
    {
        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public string Serialize<T>(T obj)
        {
            // Null-valued properties are left out of the output instead of being written as JSON
            // null.
            return JsonConvert.SerializeObject(obj,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
        }
    }
}
