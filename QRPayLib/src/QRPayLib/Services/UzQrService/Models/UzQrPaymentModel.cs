/*
 * Request and response shapes for UzQR online orders, whose property names become the JSON field
 * names. UzQrPaymentModel carries the order total, its guid and optional per-item fiscal lines;
 * UzQrResultModel holds the invoice uuid, checkout URL and status.
 */
using System.Collections.Generic;

namespace QRPayLib.Services.UzQrService.Models
{
    public class UzQrPaymentModel
    {
        public decimal amount { get; set; }

        public string guid { get; set; }

        public List<OfdModel> ofd { get; set; }
    }
    public class OfdModel
    {
        public string name { get; set; }

        public string mxik { get; set; }

        public string package_code { get; set; }

        public decimal price { get; set; }

        public decimal qty { get; set; }

        public decimal vat { get; set; }

        public decimal total { get; set; }

        /// <summary>
        /// Defaults to an empty string, so an unset mark serializes as "" rather than null.
        /// </summary>
        public string mark { get; set; } = "";
    }
    public class UzQrResultModel
    {
        public string uuid { get; set; }

        public string checkout_url { get; set; }

        public string phone { get; set; }

        public string status { get; set; }
    }
}
