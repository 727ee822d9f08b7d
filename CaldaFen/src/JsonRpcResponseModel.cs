/*
 * JSON-RPC response envelope read in Send; only result and error are copied out, and id is
 * dropped.
 */
using Newtonsoft.Json;

namespace CaldaFen
{
    public class JsonRpcResponseModel<T>
    {
        [JsonProperty("result")]
        public T Result { get; set; }

        [JsonProperty("error")]
        public JsonRpcResponseErrorModel Error { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
