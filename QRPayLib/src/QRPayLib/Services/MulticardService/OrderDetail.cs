/*
 * Builds the order body sent when a receipt is created. Fill copies a till's OrderInfo into
 * OrderDetail: the employee, table and cash desk references become RefModel, and the lines and
 * discounts become Item and Discount. Property names are serialized as they stand, so they form
 * the JSON field names of the request.
 */
using QRPayLib.Services.PaymentService;
using QRPay_Base.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QRPayLib.Services.MulticardService
{
    public class OrderDetail : QRPayLib.Models.BaseRecieptCreateModel
    {
        public string guid { get; set; }
        public long orderSum { get; set; }
        public long unpaidSum { get; set; }
        public long discountSum { get; set; }
        public long totalPieces { get; set; }
        public string number { get; set; }
        public RefModel employee { get; set; }
        public RefModel table { get; set; }
        public RefModel cashdesk { get; set; }
        public List<Item> items { get; set; }
        public List<Discount> discounts { get; set; } = new List<Discount>();
        public int guestCount { get; set; }
        public DateTime open { get; set; }
        public DateTime? close { get; set; }
        public int finished { get; set; }
        public long paid { get; set; }
        /// <summary>
        /// A public field, which Newtonsoft serializes like a property, so every request carries
        /// this fixed type value.
        /// </summary>
        public string type = "rahmatqr";
        /// <summary>
        /// Expects the order's employee, table, cashdesk, items and discounts to be non-null. A
        /// null one throws during the copy and leaves the object half filled.
        /// </summary>
        public void Fill(OrderInfo order)
        {
            guid = order.guid;
            number = order.number;
            orderSum = order.orderSum;
            // The unpaid sum is the till's own, so a 100000 order with 40000 paid sends 60000.
            unpaidSum = order.unpaidSum;
            // discountSum is sent as a non-negative number: -5000 and 5000 both become 5000.
            discountSum = Math.Abs(order.discountSum);
            totalPieces = order.totalPieces;
            paid = order.paid;
            finished = order.finished;
            employee = getRefModel(order.employee);
            table = getRefModel(order.table);
            cashdesk = getRefModel(order.cashdesk);
            guestCount = order.guestCount;
            open = order.open;
            close = order.close;
            // Each line is copied field by field. count stays decimal, so a quantity such as 0.5
            // passes through unchanged.
            items = order.items.Select(s => new Item()
            {
                code = s.code,
                count = s.count,
                mxik=s.mxik,
                name = s.name,
                packageCode = s.packageCode,
                price = s.price,
                tax = s.tax,
                units = s.units
            }).ToList();
            // Replaces the initial empty list with the order's own discounts.
            this.discounts = order.discounts.Select(s => new Discount()
            {
                Code = s.Code,
                Amount = s.Amount,
                Name = s.Name
            }).ToList();
        }
        RefModel getRefModel(Info model)
        {
            return new RefModel(model.Id,model.Code,model.Name);
        }
    }
    /// <summary>
    /// The parameterless constructor lets Newtonsoft create the object when it reads JSON.
    /// </summary>
    public class RefModel
    {
        public RefModel() { }
        public RefModel(string id, int? code, string name)
        {
            Id = id;
            Code = code;
            Name = name;
        }
        public string Id { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }
    public class Discount
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public long Amount { get; set; }
    }
    public class Item
    {
        public string code { get; set; }
        public string name { get; set; }
        public long price { get; set; }
        public decimal count { get; set; }
        public string mxik { get; set; }
        public string tax { get; set; }
        public string packageCode { get; set; }
        public int units { get; set; }
    }
}
