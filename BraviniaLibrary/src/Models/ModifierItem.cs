/*
 * Holds one modifier with its identifiers, names, status and optional price list. The nested
 * PriceItem mirrors a PRICES row, including the min and max tarif amounts kept as strings, and it
 * classifies the row through Species. ModifierItemEx extends this class with scheme details.
 */
using System.Collections.Generic;

namespace BraviniaLibrary.Models
{
    public class ModifierItem
    {
        public long Ident { get; set; }
        public long ItemIdent { get; set; }
        public long SourceIdent { get; set; }
        public string GUIDString { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string AltName { get; set; }
        public string Status { get; set; }
        public long MainParentIdent { get; set; }
        public string ExtCode { get; set; }
        public long Dish { get; set; }
        public long MaxOneDish { get; set; }
        /// <summary>
        /// Starts null, not an empty list. The ModifierItemEx copy constructors do not carry it
        /// over either, so callers must check for null before iterating.
        /// </summary>
        public List<PriceItem> Prices { get; set; } = null;

        public override string ToString()
        {
            // Prints only identifying fields; Status, AltName, ExtCode, MaxOneDish and Prices are
            // left out.
            return $"Name:{Name}, Ident:{Ident}, SourceIdent:{SourceIdent}, Code:{Code}, MainParentIdent:{MainParentIdent}, Dish:{Dish}";
        }

        /// <summary>
        /// Unlike MenuItem.PriceItem, this class carries MinTarifAmount and MaxTarifAmount per
        /// price row as strings and has no bonus flag.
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
            public string MinTarifAmount { get; set; }
            public string MaxTarifAmount { get; set; }

            public bool IspsDish
            {
                get { return Species == "psDish"; }
            }
            /// <summary>
            /// Is true only for the exact Species "psModifierCombo"; IspsDish and this flag can
            /// never both be true.
            /// </summary>
            public bool IspsModifierCombo
            {
                get { return Species == "psModifierCombo"; }
            }
            public override string ToString()
            {
                return $"PriceType:{PriceType}, Species:{Species}, Modifiers:{Modifiers}, Value:{Value}, ObjectID:{ObjectID}";
            }
        }
    }
}
