/*
 * Entity of one Payments row; ForNew fills a fresh row with status New, leaving Id for the
 * database to assign on insert.
 */
using QRPay_Base.Enums;
using QRPayLib.Enums;
using System;

namespace QRPayLib.Data
{
    /// <summary>
    /// One invoice made at a provider for an order; Amount is in minor units.
    /// </summary>
    public class Payment
    {
        public int Id { get; set; }
        public string InvoiceId { get; set; }
        public string OrderId { get; set; }
        public int Amount { get; set; }
        public PaymentMethod Type { get; set; }
        public PayStatus Status { get; set; }
        public string FixalInfo { get; set; }
        public bool IsSended { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// CreateDate and ChangeDate get the same local DateTime.Now value, so a row whose two
        /// dates are equal has not been changed since it was created.
        /// </summary>
        public static Payment ForNew(int amount, string invoiceId, string apiOrderId, PaymentMethod paymentMethod)
        {
            var now = DateTime.Now;
            return new Payment
            {
                Amount = amount,
                InvoiceId = invoiceId,
                OrderId = apiOrderId,
                Type = paymentMethod,
                Status = PayStatus.New,
                CreateDate = now,
                ChangeDate = now
            };
        }
    }
}
