/*
 * Holds the application settings as plain settable properties, ready to be filled by a JSON
 * deserializer. Payment ports are kept as one JSON string, and PaymentPortsValue turns that string
 * into a list of PortDatas entries, each with a port, a type and a timeout.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BraviniaLibrary.Models.AppModels
{
    public class BraviniaConfig
    {
        public int PortListener { get; set; }
        public string XmlInterfaceUrl { get; set; }
        public string XmlInterfaceLogin { get; set; }
        public string XmlInterfacePassword { get; set; }
        public int TimeOut { get; set; }
        public string Tax { get; set; }
        public int MxikUpdateMinute { get; set; }
        public int AppType { get; set; }
        public int DefaultUnit { get; set; }
        public string PaymentPorts { get; set; }

        public class PortDatas
        {
            public int Port { get; set; }
            public int Type { get; set; }
            public int TimeOut { get; set; }
        }

        /// <summary>
        /// Parses PaymentPorts again on every read. Each access returns a newly built list, and
        /// edits to that list never reach PaymentPorts. To change the ports, replace the string
        /// itself.
        /// </summary>
        public List<PortDatas> PaymentPortsValue
        {
            get
            {
                return JsonConvert.DeserializeObject<List<PortDatas>>(PaymentPorts);
            }
        }

        public string CurrencyId { get; set; }
        public string CurrencyUzQrId { get; set; }
    }
}
