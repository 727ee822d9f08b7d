/*
 * Defines a stored receipt and its line items, with a key and string length limits from
 * DataAnnotations. Most setters are private, so those values arrive through the constructors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace QRPayLib.Services.PaymeService.Models
{
    public class PaymeReceipt
    {
        [Key]
        public Guid Id { get; private set; }

        /// <summary>
        /// StringLength caps PaymeId at 30 characters when it is validated; the attribute does not
        /// shorten the value itself.
        /// </summary>
        [StringLength(30)]
        public string PaymeId { get; set; }
        public DateTime Time { get; private set; }        
        public long Amount { get; set; }
        public Guid OrderId { get; private set; }
        public long OrderNumber { get; private set; }
        [StringLength(12)]
        public string Phone { get; set; }
        public PaymeReceiptState State { get; set; }

        [StringLength(256)]
        public string CreatedBy { get; private set; }
        public List<PaymeReceiptItem> Items { get; private set; }
        public string MerchantSettings { get; set; }
        public PaymeReceiptType Type { get; set; }
        /// <summary>
        /// Every public constructor chains here, so Items is never null after construction and
        /// always starts empty.
        /// </summary>
        private PaymeReceipt()
        {
            Items = new List<PaymeReceiptItem>();
        }
        public PaymeReceipt(DateTime time, long amount, Guid orderId, long orderNumber, string createdBy) : this()
        {
            // Only this constructor assigns a new Guid; the other two leave Id at Guid.Empty.
            Id = Guid.NewGuid();
            Time = time;
            Amount = amount;
            OrderId = orderId;
            OrderNumber = orderNumber;
            CreatedBy = createdBy;
        }

        public PaymeReceipt(string paymeId, DateTime time, long amount, Guid orderId, long orderNumber, string createdBy) : this()
        {
            PaymeId = paymeId;
            Time = time;
            Amount = amount;
            OrderId = orderId;
            OrderNumber = orderNumber;
            CreatedBy = createdBy;
        }
        /// <summary>
        /// Sets only PaymeId, so Time, Amount, the order fields and CreatedBy keep their defaults.
        /// </summary>
        public PaymeReceipt(string paymeId) : this()
        {
            PaymeId = paymeId;
        }
    }

    public class PaymeReceiptItem
    {
        [Key]
        public Guid Id { get; private set; }
        public Guid ProductId { get; private set; }
        public long Amount { get; private set; }
        public Guid OrderItemId { get; private set; }
        public int Quantity { get; set; }
        [StringLength(256)]
        public string CreatedBy { get; private set; }

        public Guid ReceiptId { get; private set; }
        public PaymeReceipt Receipt { get; private set; }

        private PaymeReceiptItem()
        {
        }

        /// <summary>
        /// Id and ReceiptId are not set here and stay Guid.Empty, and Receipt stays null.
        /// </summary>
        public PaymeReceiptItem(Guid productId, Guid orderItemId, long amount, int quantity, string createdBy)
        {
            ProductId = productId;
            Amount = amount;
            OrderItemId = orderItemId;
            CreatedBy = createdBy;
            Quantity = quantity;
        }
    }

}
