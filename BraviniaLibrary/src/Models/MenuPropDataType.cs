/*
 * Holds one property type row; its last three fields match the PropMask of
 * RkQuery.GetMXIKTypeIdent.
 */
namespace BraviniaLibrary.Models
{
    public class MenuPropDataType
    {
        public string Ident { get; set; }
        public string ItemIdent { get; set; }
        public string RKPropName { get; set; }
        public string RKTypeName { get; set; }
    }
}
