// Stand-in for the phone (continued): its GPS. A position typed as "gps LAT LNG" is what the app's
// Geolocation calls read, and the fused location provider delivers it to its registered callbacks.
using System.Globalization;

namespace Phone
{
    public sealed partial class Phone
    {
        static string Gps(string position)
        {
            var p = position.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            if (p.Length != 2 || !double.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                return "gps takes LAT LNG";
            Xamarin.Essentials.Geolocation.DevicePosition = new Xamarin.Essentials.Location(lat, lng);
            Android.Gms.Location.FusedLocationProviderClient.DeviceMoved(lat, lng);
            return null;
        }
    }
}
