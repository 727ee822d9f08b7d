/*
 * Holds one QR payment's amount, commission, link, status, JSON payload, note, command time and
 * invoice id, matching OrderInfoEvent's parameters apart from commission and date.
 */
using System;
using QRPay_Base.Enums;

namespace QRPay_Base.Models
{
    public class QrAppModel
    {
        public decimal amount { get; set; }
        public decimal commissionAmount { get; set; }
        public string url { get; set; }
        public PaymentStatus status { get; set; }
        public string jsonData { get; set; }
        public string note { get; set; }
        public DateTime commandDate { get; set; }
        public string InvoiceId { get; set; }
    }
}
