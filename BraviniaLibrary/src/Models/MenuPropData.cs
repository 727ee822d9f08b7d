/*
 * Holds one property row; its last four fields match the PropMask that RkQuery.GetMXIKs requests.
 */
namespace BraviniaLibrary.Models
{
    public class MenuPropData
    {
        public string Ident { get; set; }
        public string ItemIdent { get; set; }
        public string RKTypeIdent { get; set; }
        public string ObjectIdent { get; set; }
        public string PropertyVal { get; set; }
    }
}
