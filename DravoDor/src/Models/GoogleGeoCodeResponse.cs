/*
 * Mirrors a geocoding JSON reply: results hold address components, each with a long name and its
 * type tags.
 */
namespace DravoDor.Models
{
    public class GoogleGeoCodeResponse
    {
        public GoogleGeoCodeResult[] results { get; set; }
    }

    public class GoogleGeoCodeResult
    {
        public GoogleAddressComponent[] address_components { get; set; }
    }

    public class GoogleAddressComponent
    {
        public string long_name { get; set; }
        public string[] types { get; set; }
    }
}
