/*
 * Receipt body sent for sale, advance and credit calls and extended by RefundReceipt; cash and
 * card totals are int values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CaldaFen.Helpers;

namespace CaldaFen
{
    public class Receipt
    {
        public int ReceivedCash { get; set; }
        /// <summary>
        /// An unset Time is not skipped: it holds DateTime.MinValue and is written in this format
        /// like any other value.
        /// </summary>
        [JsonProperty(PropertyName = "Time", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(DateFormatConverter), "yyyy-MM-dd HH:mm:ss")]
        public DateTime Time { get; set; }
        public ExtraInfo ExtraInfo { get; set; }
        public List<Item> Items { get; set; }
        public int ReceivedCard { get; set; }
        public Location Location { get; set; }
    }
}
