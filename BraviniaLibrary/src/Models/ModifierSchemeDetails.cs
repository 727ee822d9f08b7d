/*
 * Holds one row of a modifier scheme as settable numeric and string fields, with ToString listing
 * all of them.
 */
using System;

namespace BraviniaLibrary.Models
{
    public class ModifierSchemeDetails
    {
        public long Ident { get; set; }
        public long ModiScheme { get; set; }
        public string ReadOnlyName { get; set; }
        public long ModiGroup { get; set; }
        public long DownLimit { get; set; }
        public long UpLimit { get; set; }
        public string Flags { get; set; }
        /// <summary>
        /// ModifierItemEx.IsDefault compares this value against its own Ident, so it must use the
        /// same numbering as ModifierItem.Ident.
        /// </summary>
        public long DefaultModifier { get; set; }

        public override string ToString()
        {
            return $"Ident:{Ident}, ModiScheme:{ModiScheme}, ReadOnlyName:{ReadOnlyName}, ModiGroup:{ModiGroup}, DownLimit:{DownLimit}, UpLimit:{UpLimit}, Flags:{Flags}, DefaultModifier:{DefaultModifier}";
        }
    }
}
