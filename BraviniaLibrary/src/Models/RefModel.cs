/*
 * Holds a reference as an Id, an optional Code and a Name; OrderModel uses it throughout.
 */
namespace BraviniaLibrary.Models
{
    public class RefModel
    {
        public string Id { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
    }
}
