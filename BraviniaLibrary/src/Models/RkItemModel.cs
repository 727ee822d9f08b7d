/*
 * Pairs a code with a name, set either through the properties or the two-argument constructor.
 */
namespace BraviniaLibrary.Models
{
    public class RkItemModel
    {
        public RkItemModel() { }

        public RkItemModel(string code, string name)
        {
            Code = code;
            Name = name;
        }
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
