/*
 * JSON-RPC 2.0 request envelope; Send fills method, id and params, while the jsonrpc version is
 * fixed and read-only.
 */
using Newtonsoft.Json;

namespace CaldaFen
{
    class JsonRpcRequestModel<T>
    {
        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("params")]
        public T Params { get; set; }

        [JsonProperty("jsonrpc")]
        public string JsonRpc { get; } = "2.0";
    }
}
