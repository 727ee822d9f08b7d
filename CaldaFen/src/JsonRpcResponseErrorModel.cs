/*
 * JSON-RPC error object; Data is an untyped object, so any JSON shape the server sends is
 * accepted.
 */
using Newtonsoft.Json;

namespace CaldaFen
{
    public class JsonRpcResponseErrorModel
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }
    }
}
