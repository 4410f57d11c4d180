// Stand-in for Xamarin.Forms.Maps' value types (Position, Distance, MapSpan) and enums; the
// package is not served here. Written from what the app and the Android head call.
using System;
using System.Globalization;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            // The longitude is stored as given here, so 190 stays 190; Xamarin.Forms.Maps'
            // Position also clamps it to the range -180 to 180.
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "{0},{1}", Latitude, Longitude);
    }

    public struct Distance : IEquatable<Distance>
    {
        private const double MetersPerMile = 1609.344;
        private const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Kilometers => Meters / MetersPerKilometer;
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);

        public bool Equals(Distance other) => Meters == other.Meters;
        public override bool Equals(object obj) => obj is Distance d && Equals(d);
        public override int GetHashCode() => Meters.GetHashCode();
        public static bool operator ==(Distance left, Distance right) => left.Equals(right);
        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);

        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "{0} m", Meters);
    }

    /// <summary>A visible map region: a centre and a radius, with the degrees it spans.</summary>
    public sealed class MapSpan
    {
        // Length of one degree of latitude (and of longitude at the equator) on the mean sphere.
        private const double MetersPerDegree = 6371000.0 * Math.PI / 180.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            // The lower bound here is 0, so a span can have zero size; Xamarin.Forms.Maps raises
            // both spans to a minimum of about one metre's worth of degrees.
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 0.0), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 0.0), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>Half of the smaller side of the region.</summary>
        public Distance Radius
        {
            get
            {
                double latMeters = LatitudeDegrees * MetersPerDegree;
                double lonMeters = LongitudeDegrees * MetersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180.0);
                return new Distance(Math.Min(latMeters, lonMeters) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2 * radius.Meters / MetersPerDegree;
            double cos = Math.Cos(center.Latitude * Math.PI / 180.0);
            double lonDegrees = cos > 1e-9 ? latDegrees / cos : 180.0;
            return new MapSpan(center, latDegrees, lonDegrees);
        }

        public override string ToString()
            => string.Format(CultureInfo.InvariantCulture, "{0} radius {1:0} m", Center, Radius.Meters);
    }
}
