/*
 * Plain data classes for an order: sums, employee, table and cash desk references as Info, line
 * items, discounts, guest count, open and close times, and how it was paid.
 */
using System;
using System.Collections.Generic;

namespace QRPay_Base.Models
{
    public class OrderInfo
    {
        public string guid { get; set; }
        public long orderSum { get; set; }
        public long unpaidSum { get; set; }
        public long discountSum { get; set; }
        public long totalPieces { get; set; }
        public string number { get; set; }
        public Info employee { get; set; }
        public Info table { get; set; }
        public Info cashdesk { get; set; }
        public Info cashInfo { get; set; }

        public List<Item> items { get; set; }
        /// <summary>
        /// Discounts start as an empty list, but items has no initializer, so items is null on a
        /// new instance until it is set.
        /// </summary>
        public List<Discount> discounts { get; set; } = new List<Discount>();
        public int guestCount { get; set; }
        public DateTime open { get; set; }
        public DateTime? close { get; set; }
        public DateTime? RemindTime { get; set; }
        public int finished { get; set; }
        public long paid { get; set; }
        public Enums.PaymentMethod paymentMethod { get; set; }
        public int RkPaymentCount { get; set; }

    }
    public class Info
    {
        public Info()
        {
        }

        /// <summary>
        /// Id and Name may be null and Code is nullable, so every part of the reference is
        /// optional.
        /// </summary>
        public Info(string id, int? code, string name)
        {
            Id = id;
            Code = code;
            Name = name;
        }

        public string Id { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }

    public class Item
    {
        public string code { get; set; }
        public string name { get; set; }
        public long price { get; set; }
        public decimal count { get; set; }
        public int units { get; set; }
        public string mxik { get; set; }
        public string tax { get; set; }
        /// <summary>
        /// Parsed on every read; a null or empty value, or text that is not an integer such as
        /// "12.5", gives 0.
        /// </summary>
        public int TaxInt { get { int.TryParse(tax, out int res); return res; } }
        public string packageCode { get; set; }
    }

    public class Discount
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public long Amount { get; set; }
    }
}
