// Stand-in for Xamarin.Essentials' Map (the served package throws on this platform): the maps app
// is a stand-in that reports, as one line of text, what it was asked to open.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Map
    {
        private static readonly object gate = new object();
        private static string lastOpened;

        /// <summary>Raised with what the maps app shows, e.g. "maps app: location 3.139,101.6869".</summary>
        public static event Action<string> Opened;

        /// <summary>The last thing the maps app was asked to show; null until then.</summary>
        public static string LastOpened
        {
            get { lock (gate) return lastOpened; }
        }

        public static Task OpenAsync(Location location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            return OpenAsync(location.Latitude, location.Longitude);
        }

        public static Task OpenAsync(double latitude, double longitude)
        {
            Show(string.Format(CultureInfo.InvariantCulture, "maps app: location {0},{1}", latitude, longitude));
            return Task.CompletedTask;
        }

        private static void Show(string text)
        {
            lock (gate) lastOpened = text;
            Opened?.Invoke(text);
        }
    }
}
