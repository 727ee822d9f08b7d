/*
 * Holds one menu item together with its prices and modifiers. The first twelve fields match the
 * PropMask that RkQuery.ActiveMenuList requests. MXIK, Tax, PackageCode, Prices, Modis and the
 * tarif amounts are not in that mask. The nested PriceItem describes one price row, and the flag
 * properties classify items and prices by exact string comparison.
 */
using System.Collections.Generic;

namespace BraviniaLibrary.Models
{
    public class MenuItem
    {
        public long Ident { get; set; }
        public string GUIDString { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string UseStartSale { get; set; }
        public string CategPath { get; set; }
        public long MainParentIdent { get; set; }
        public long ModiScheme { get; set; }
        public string SaleObjectType { get; set; }
        public string ComboScheme { get; set; }
        public string TaxDishType { get; set; }
        public string MXIK { get; set; }
        public string Tax { get; set; }
        public string PackageCode { get; set; }
        /// <summary>
        /// Starts null rather than empty, so code reading Prices or Modis must check for null
        /// before iterating.
        /// </summary>
        public List<PriceItem> Prices { get; set; } = null;

        public bool IsActive
        {
            get { return Status == "rsActive"; }
        }

        /// <summary>
        /// Is true only for the exact value "sotComboMenuItem"; any other value, or null, counts as
        /// not a combo.
        /// </summary>
        public bool IsCombo
        {
            get { return SaleObjectType == "sotComboMenuItem"; }
        }

        public List<ModifierItemEx> Modis { get; set; } = null;

        public override string ToString()
        {
            // Leaves out Ident, GUIDString, Status, Prices and Modis, so two items can print the
            // same text.
            return $"Name:{Name}, Code:{Code}, MainParentIdent:{MainParentIdent}, ModiScheme:{ModiScheme}, CategPath:{CategPath}, MXIK:{MXIK}, Tax:{Tax}, PackageCode:{PackageCode}";
        }

        public string MinTarifAmount { get; set; }

        public string MaxTarifAmount { get; set; }

        /// <summary>
        /// Matches the PRICES PropMask fields except CategPath and the tarif amounts. For menu
        /// items, those tarif amounts sit on MenuItem itself.
        /// </summary>
        public class PriceItem
        {
            public long Ident { get; set; }
            public long ItemIdent { get; set; }
            public long SourceIdent { get; set; }
            public long ObjectID { get; set; }
            public string Species { get; set; }
            public long PriceType { get; set; }
            public string Modifiers { get; set; }
            public long Value { get; set; }
            
            public bool IspsDish
            {
                get { return Species == "psDish"; }
            }
            /// <summary>
            /// Needs both Species "psBonus" and a Modifiers string of exactly "[]". A bonus price
            /// that lists any modifiers, has null Modifiers, or has "[ ]" with a space yields
            /// false.
            /// </summary>
            public bool IspsBonus
            {
                get { return Species == "psBonus" && Modifiers == "[]"; }
            }

            public override string ToString()
            {
                return $"PriceType:{PriceType}, Species:{Species}, Modifiers:{Modifiers}, Value:{Value}, ObjectID:{ObjectID}";
            }
        }
    }
}
