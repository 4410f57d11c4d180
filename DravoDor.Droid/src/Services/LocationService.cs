using Android.Content;
using DravoDor.Droid.LocationServices;
using DravoDor.UI.Interface;
using FormsToolkit;
using Xamarin.Forms;

[assembly: Dependency(typeof(DravoDor.Droid.Services.LocationService))]

namespace DravoDor.Droid.Services
{
    /// <summary>
    /// Ride tracking: binds LocationUpdatesService, which starts its location updates once connected.
    /// </summary>
    public class LocationService : ILocation
    {
        CustomServiceConnection connection;

        public void StartServices()
        {
            connection = new CustomServiceConnection();
            MainActivity.Current.BindService(new Intent(MainActivity.Current, typeof(LocationUpdatesService)), connection, Bind.AutoCreate);
        }

        /// <summary>
        /// Does nothing when no tracking runs: the home page calls it at the end of every ride.
        /// </summary>
        public void StopServices()
        {
            if (connection == null)
                return;
            connection.Service?.RemoveLocationUpdates();
            MainActivity.Current.UnbindService(connection);
            connection = null;
            MessagingService.Current.SendMessage(MessageKeys.BackgroundLocationStopped);
        }
    }
}
