/*
 * Request bodies for NewOrder and SetOrderFiscal; Amount together with Detail.guid forms the
 * status key.
 */
using QRPay_Base.Models;

namespace WebApiLibrary.Models
{
    public class OrderInfoRequest
    {
        public decimal Amount { get; set; }
        public OrderInfo Detail { get; set; }
    }

    public class OrderInfoFiscalRequest
    {
        public string invoceId { get; set; }
        public string fiscalData { get; set; }
    }
}
