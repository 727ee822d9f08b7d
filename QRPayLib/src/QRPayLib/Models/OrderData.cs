/*
 * Order record for one payment. New stamps it with a fresh Guid and the current time and copies
 * the API id and payment method from an OrderInfo. SetInvoiceData later stores the invoice id, QR
 * link and phone that MulticardInvoice copies from an order.
 */
using QRPay_Base.Enums;
using QRPay_Base.Models;
using QRPayLib.Enums;
using System;

namespace QRPayLib.Models
{
    public class OrderData
    {
        public Guid Id { get; set; }
        public string ApiOrderId { get; set; }
        public int Amount { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime ConfirmDate { get; set; }
        public bool IsProcess { get; set; } = false;
        public PayStatus Status { get; set; } = PayStatus.New;
        /// <summary>
        /// These three default to empty strings, so a fresh order never hands null to
        /// MulticardInvoice unless a caller assigns one.
        /// </summary>
        public string qrLink { get; set; } = "";
        public string invoiceId { get; set; } = "";
        public string phone { get; set; } = "";
        public bool IsSendedToFix { get; set; } = false;
        public PayedType PayedFrom { get; set; } = PayedType.None;
        public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.None;
      

        /// <summary>
        /// Nested type with a byte underlying type; outside this class it is written
        /// OrderData.PayedType.
        /// </summary>
        public enum PayedType: byte
        {
            None = 0,
            Rahmat = 1,
            PostTerminal = 2,
            Endpoint = 3,
            DushanbeCity = 4,
            UzQrRahmat = 5,
           
        }

        public OrderInfo Order { get; set; }

        /// <summary>
        /// A null orderInfo throws NullReferenceException when its guid is read. Status, processing
        /// and fix flags and PayedFrom are reset to their starting values.
        /// </summary>
        public static OrderData New(int amount, OrderInfo orderInfo)
        {
            // Reading the clock once makes ConfirmDate equal to CreateDate on a new order.
            DateTime now = DateTime.Now;
            var newOrder = new OrderData
            {
                Amount = amount,
                ConfirmDate = now,
                CreateDate = now,
                Id = Guid.NewGuid(),
                IsProcess = false,
                ApiOrderId = orderInfo.guid,
                Status = QRPayLib.Enums.PayStatus.New,
                Order = orderInfo,
                PayedFrom = PayedType.None,
                IsSendedToFix = false,
                PaymentMethod = orderInfo.paymentMethod
            };
            return newOrder;
        }

        /// <summary>
        /// Overwrites all three values with no checks; null arguments are stored as given.
        /// </summary>
        public void SetInvoiceData(string invoiceId, string qr, string phone)
        {
           this.invoiceId = invoiceId;
           this.qrLink = qr;
           this.phone = phone;
        }
    }
}
