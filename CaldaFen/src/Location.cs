/*
 * Coordinates attached to a receipt, as double latitude and longitude.
 */
namespace CaldaFen
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
