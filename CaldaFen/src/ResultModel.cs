/*
 * What every FiscalDriveAPI call returns: the JSON-RPC result and error copied from the response,
 * so check Error before using Result.
 */
using Newtonsoft.Json;

namespace CaldaFen
{
    public class ResultModel<T>
    {
        [JsonProperty("result")]
        public T Result { get; set; }

        [JsonProperty("error")]
        public JsonRpcResponseErrorModel Error { get; set; }
    }
}
