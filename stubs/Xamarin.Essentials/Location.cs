// Stand-in for Xamarin.Essentials' Location and distance calculation (the served package is
// replaced whole here). The distance is the great-circle (haversine) distance on a sphere of the
// Earth's mean radius.
using System;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        private const double EarthRadiusKm = 6371.0;
        private const double KmPerMile = 1.609344;

        public Location()
        {
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(double latitude, double longitude) : this()
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// Copies only latitude, longitude, accuracy and timestamp, the properties this stub has;
        /// Xamarin.Essentials' Location also carries altitude, speed and course, and its copy
        /// constructor copies those too.
        /// </summary>
        public Location(Location point)
        {
            if (point == null) throw new ArgumentNullException(nameof(point));
            Latitude = point.Latitude;
            Longitude = point.Longitude;
            Accuracy = point.Accuracy;
            Timestamp = point.Timestamp;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Horizontal accuracy in metres, when known.</summary>
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            if (locationStart == null) throw new ArgumentNullException(nameof(locationStart));
            if (locationEnd == null) throw new ArgumentNullException(nameof(locationEnd));
            return CalculateDistance(locationStart.Latitude, locationStart.Longitude,
                locationEnd.Latitude, locationEnd.Longitude, units);
        }

        public static double CalculateDistance(double latitudeStart, double longitudeStart,
            double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double dLat = ToRadians(latitudeEnd - latitudeStart);
            double dLon = ToRadians(longitudeEnd - longitudeStart);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                     + Math.Cos(ToRadians(latitudeStart)) * Math.Cos(ToRadians(latitudeEnd))
                     * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            double km = EarthRadiusKm * c;
            switch (units)
            {
                case DistanceUnits.Kilometers: return km;
                case DistanceUnits.Miles: return km / KmPerMile;
                default: throw new ArgumentOutOfRangeException(nameof(units));
            }
        }

        public double CalculateDistance(Location locationEnd, DistanceUnits units)
            => CalculateDistance(this, locationEnd, units);

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public override string ToString() => FormattableString.Invariant(
            $"Latitude: {Latitude}, Longitude: {Longitude}, Accuracy: {Accuracy}, Timestamp: {Timestamp}");
    }
}
