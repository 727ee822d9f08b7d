/*
 * Models one order as a tree of plain objects, ready to be filled from an order response. The
 * order holds totals, references built from RefModel, a guest list and a list of sessions. Each
 * session holds its own references plus lists of dishes, discounts, combos and payments, and
 * combos nest components that carry their own modifiers. Nearly every reference and list starts as
 * a non-null empty object, so callers can walk the tree without null checks. The exceptions are
 * the modifier and component lists, which start null.
 */
using System;
using System.Collections.Generic;

namespace BraviniaLibrary.Models
{
    public class OrderModel
    {
        public string Visit { get; set; }
        public string OrderIdent { get; set; }
        public string Guid { get; set; }
        public string OrderName { get; set; }
        public string Version { get; set; }
        public string Locked { get; set; }
        public string Crc32 { get; set; }
        /// <summary>
        /// Money and count fields are long, so sums can be added up without overflow in any
        /// realistic range.
        /// </summary>
        public long OrderSum { get; set; }
        public long UnpaidSum { get; set; }
        public long DiscountSum { get; set; }
        public long TotalPieces { get; set; }
        public string SeqNumber { get; set; }
        public long Paid { get; set; }
        /// <summary>
        /// Finished is a raw int. Unlike SessionItem, no helper turns it into a bool, so callers
        /// compare the number themselves.
        /// </summary>
        public int Finished { get; set; }
        public string PersistentComment { get; set; }
        public string NonPersistentComment { get; set; }
        /// <summary>
        /// Unset DateTime fields hold DateTime.MinValue rather than null, so an order without an
        /// open time cannot be told apart from one opened at that instant.
        /// </summary>
        public DateTime OpenTime { get; set; }
        public int CookMins { get; set; }
        public bool PrintBill { get; set; }
        public int RkPaymentCount { get; set; }

        /// <summary>
        /// Creator, Waiter, OrderCategory, OrderType and Table start with a preset Code and null Id
        /// and Name. Station starts with everything null.
        /// </summary>
        public RefModel Creator { get; set; } = new RefModel() { Code = 10 };
        public RefModel Waiter { get; set; } = new RefModel() { Code = 10 };
        public RefModel OrderCategory { get; set; } = new RefModel() { Code = 2 };
        public RefModel OrderType { get; set; } = new RefModel() { Code = 2 };
        public RefModel Table { get; set; } = new RefModel() { Code = 13 };
        public RefModel Station { get; set; } = new RefModel() { };
        /// <summary>
        /// Guests and Session start non-null, so adding guests or sessions needs no prior
        /// allocation.
        /// </summary>
        public GuestList Guests { get; set; } = new GuestList();
        
        public List<SessionItem> Session { get; set; } = new List<SessionItem>();

        /// <summary>
        /// Count is stored apart from the Guest list, and nothing keeps the two in step. A list
        /// with three guests can still carry any Count.
        /// </summary>
        public class GuestList
        {
            public int Count { get; set; }
            public List<GuestItem> Guest { get; set; } = new List<GuestItem>();

            public class GuestItem
            {
                public string GuestLabel { get; set; }
            }
        }

        /// <summary>
        /// Holds one session within the order. Its lists start empty so items can be appended
        /// directly.
        /// </summary>
        public class SessionItem
        {
            public long Uni { get; set; }
            public string Line_guid { get; set; }
            public int State { get; set; }
            public long SessionID { get; set; }
            public int IsDraft { get; set; }
            public DateTime RemindTime { get; set; }
            public DateTime StartService { get; set; }
            public int Printed { get; set; }
            public int CookMins { get; set; }

            /// <summary>
            /// Is true only when IsDraft is exactly 1, so values 0, 2 or -1 all give false.
            /// </summary>
            public bool GetIsDraft()
            {
                return IsDraft == 1;
            }

            /// <summary>
            /// Applies the same rule to Printed: only 1 means printed.
            /// </summary>
            public bool GetPrinted()
            {
                return Printed == 1;
            }

            /// <summary>
            /// Each session reference starts as an empty RefModel with Code null, unlike the
            /// order-level defaults that preset Code.
            /// </summary>
            public RefModel Station { get; set; } = new RefModel() { };
            public RefModel Author { get; set; } = new RefModel() { };
            public RefModel Creator { get; set; } = new RefModel() { };
            public RefModel PriceScale { get; set; } = new RefModel() { };
            public RefModel TradeGroup { get; set; } = new RefModel() { };

            /// <summary>
            /// These four lists start empty, while DishItem.Modi, ComboItem.Component and
            /// ComboComponent.ComboModi start null and need a null check.
            /// </summary>
            public List<DishItem> Dish { get; set; } = new List<DishItem>();
            public List<DiscountItem> Discount { get; set; } = new List<DiscountItem>();
            public List<ComboItem> Combo { get; set; } = new List<ComboItem>();
            public List<PayItem> Pay { get; set; } = new List<PayItem>();

            /// <summary>
            /// Uni is an int here and in the other line types, but a long on SessionItem itself.
            /// </summary>
            public class DiscountItem
            {
                public long Id { get; set; }
                public string Code { get; set; }
                public string Name { get; set; }
                public int Uni { get; set; }
                public string Line_guid { get; set; }
                public int State { get; set; }
                public string Guid { get; set; }
                public long Amount { get; set; }
            }

            /// <summary>
            /// Carries price, amount, paid amount, current and source quantity for one dish line,
            /// with optional modifiers in Modi.
            /// </summary>
            public class DishItem
            {
                public long Id { get; set; }
                public string Code { get; set; }
                public string Name { get; set; }
                public int Uni { get; set; }
                public string Line_guid { get; set; }
                public int State { get; set; }
                public string Guid { get; set; }
                public long Price { get; set; }
                public long Amount { get; set; }
                public string Kdsstate { get; set; }
                public long PaidAmount { get; set; }
                public long Quantity { get; set; }
                public long SrcQuantity { get; set; }

                /// <summary>
                /// Stays null when the dish has no modifiers, rather than holding an empty list.
                /// </summary>
                public List<Modi> Modi { get; set; } = null;
            }

            /// <summary>
            /// Has the same fields as DishItem, except that Component holds the combo's parts in
            /// place of Modi.
            /// </summary>
            public class ComboItem
            {
                public long Id { get; set; }
                public string Code { get; set; }
                public string Name { get; set; }
                public int Uni { get; set; }
                public string Line_guid { get; set; }
                public int State { get; set; }
                public string Guid { get; set; }
                public long Price { get; set; }
                public long Amount { get; set; }
                public string Kdsstate { get; set; }
                public long PaidAmount { get; set; }
                public long Quantity { get; set; }
                public long SrcQuantity { get; set; }
                public List<ComboComponent> Component { get; set; } = null;
            }

            /// <summary>
            /// Uses Count instead of the Quantity and SrcQuantity pair found on dish and combo
            /// lines.
            /// </summary>
            public class ComboComponent
            {
                public long Id { get; set; }
                public string Code { get; set; }
                public string Name { get; set; }
                public int Uni { get; set; }
                public string Line_guid { get; set; }
                public int State { get; set; }
                public string Guid { get; set; }
                public long Price { get; set; }
                public long Amount { get; set; }
                public string Kdsstate { get; set; }
                public long PaidAmount { get; set; }
                public long Count { get; set; }
                public List<ComboComponentModi> ComboModi { get; set; } = null;
            }

            public class ComboComponentModi
            {
                public long Id { get; set; }
                public string Code { get; set; }
                public string Name { get; set; }
            }

            /// <summary>
            /// Id is a string here, while every other line type uses a long Id.
            /// </summary>
            public class PayItem
            {
                public string Id { get; set; }
                public string Code { get; set; }
                public string Name { get; set; }
                public int Uni { get; set; }
                public string Line_guid { get; set; }
                public int State { get; set; }
                public string Guid { get; set; }
                public long Amount { get; set; }                
            }

            /// <summary>
            /// Holds one modifier applied to a dish line: its id, how many were applied, and its
            /// name.
            /// </summary>
            public class Modi
            {
                public long Id { get; set; }
                public int Count { get; set; }
                public string Name { get; set; }
            }
        }
    }
}
