// Stand-in for Xamarin.Essentials' Geolocation (the served package throws on this platform):
// the GPS answers from the phone stand-in's position, set through DevicePosition.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = GeolocationAccuracy.Default;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy) : this()
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    /// <summary>Thrown when the device has no location to give (location services off).</summary>
    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() : base("Location services are not enabled on the device.") { }
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public static class Geolocation
    {
        private static readonly object gate = new object();
        private static Location devicePosition;

        /// <summary>
        /// The phone's position (set by the phone stand-in); null means the device has no fix.
        /// </summary>
        public static Location DevicePosition
        {
            get { lock (gate) return devicePosition == null ? null : new Location(devicePosition); }
            set { lock (gate) devicePosition = value == null ? null : new Location(value); }
        }

        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult(DevicePosition);
        }

        public static Task<Location> GetLocationAsync() => GetLocationAsync(new GeolocationRequest());

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
            => GetLocationAsync(request, CancellationToken.None);

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            cancelToken.ThrowIfCancellationRequested();
            var position = DevicePosition;
            if (position == null)
                return Task.FromException<Location>(new FeatureNotEnabledException());
            // A fresh fix: stamped now.
            position.Timestamp = DateTimeOffset.UtcNow;
            return Task.FromResult(position);
        }
    }
}
