/*
 * Parameters for the open Z-report call: the factory ID and a local timestamp written as
 * year-month-day hours:minutes:seconds text.
 */
using System;
using Newtonsoft.Json;
using CaldaFen.Helpers;

namespace CaldaFen
{
    public class OpenZReportParamModel
    {
        public string FactoryID { get; set; }

        [JsonProperty(PropertyName = "Time", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(DateFormatConverter), "yyyy-MM-dd HH:mm:ss")]
        public DateTime Time { get; set; }
    }
}
