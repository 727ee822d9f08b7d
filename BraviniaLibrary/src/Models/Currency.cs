/*
 * Describes one currency record with settable string fields and two flags computed from them.
 */
namespace BraviniaLibrary.Models
{
    public class Currency
    {
        public string Ident { get; set; } = null;
        public string Name { get; set; } = null;
        public string AltName { get; set; } = null;
        public string Status { get; set; } = null;
        public string MainParentIdent { get; set; } = null;
        
        public bool IsActive
        {
            // Both flags use exact, case-sensitive string equality, so a null field simply gives
            // false.
            get { return Status == "rsActive"; }
        }

        public bool IsAccess
        {
            get { return MainParentIdent == "101"; }
        }
    }
}
