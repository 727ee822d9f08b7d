/*
 * Adds a scheme number and scheme details to a modifier, which lets IsDefault tell whether this
 * modifier is the scheme's default. Two copy constructors build one from a plain ModifierItem or
 * from another ModifierItemEx.
 */
namespace BraviniaLibrary.Models
{
    public class ModifierItemEx : ModifierItem
    {
        public ModifierItemEx()
        {

        }

        /// <summary>
        /// Copies eleven scalar fields from the source, but not MaxOneDish or Prices. ModiScheme
        /// stays 0 and Details stays null, so IsDefault is false until Details is assigned.
        /// </summary>
        public ModifierItemEx(ModifierItem modifierItem)
        {
            this.Ident = modifierItem.Ident;
            this.ItemIdent = modifierItem.ItemIdent;
            this.SourceIdent = modifierItem.SourceIdent;
            this.GUIDString = modifierItem.GUIDString;
            this.Code = modifierItem.Code;
            this.Name = modifierItem.Name;
            this.AltName = modifierItem.AltName;
            this.Status = modifierItem.Status;
            this.MainParentIdent = modifierItem.MainParentIdent;
            this.ExtCode = modifierItem.ExtCode;
            this.Dish = modifierItem.Dish;
        }


        /// <summary>
        /// Copies the same eleven fields as the other constructor. MaxOneDish, Prices, ModiScheme
        /// and Details are not copied, so a copy of a default modifier reports IsDefault false
        /// until its Details is set again.
        /// </summary>
        public ModifierItemEx(ModifierItemEx modifierItem)
        {
            this.Ident = modifierItem.Ident;
            this.ItemIdent = modifierItem.ItemIdent;
            this.SourceIdent = modifierItem.SourceIdent;
            this.GUIDString = modifierItem.GUIDString;
            this.Code = modifierItem.Code;
            this.Name = modifierItem.Name;
            this.AltName = modifierItem.AltName;
            this.Status = modifierItem.Status;
            this.MainParentIdent = modifierItem.MainParentIdent;
            this.ExtCode = modifierItem.ExtCode;
            this.Dish = modifierItem.Dish;
        }

        public long ModiScheme { get; set; }

        public ModifierSchemeDetails Details { get; set; } = null;

        /// <summary>
        /// Compares the scheme's DefaultModifier with this modifier's Ident. With DefaultModifier
        /// 15 and Ident 15 it returns true; with Ident 16 it returns false, and so does a null
        /// Details.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                if (Details != null)
                    return Details.DefaultModifier == Ident;
                else
                    return false;
            }
        }

        public override string ToString()
        {
            // With null Details the null-conditional yields null, and concatenation treats it as
            // empty, giving "...; Details:{}".
            return base.ToString() + "; Details:{" + Details?.ToString() + "}";
        }
    }
}
