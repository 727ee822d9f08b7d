/*
 * Holds Ident, ItemIdent and Name; GetTaxDishTypes requests only ItemIdent and Name.
 */
namespace BraviniaLibrary.Models
{
    public class TaxDishType
    {
        public string Ident { get; set; }
        public string ItemIdent { get; set; }
        public string Name { get; set; }
    }
}
