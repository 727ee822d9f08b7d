/*
 * Settings for URL, factory ID, coordinates and an access flag, as plain properties without
 * serialization attributes.
 */
namespace CaldaFen
{
    public class VirtualPosConfig
    {
        public string Url { get; set; }
        public string FactoryId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public bool IsAccess { get; set; }
    }
}
