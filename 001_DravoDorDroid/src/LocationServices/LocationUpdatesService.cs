using Android.App;
using Android.Content;
using Android.OS;
using Android.Gms.Location;
using Android.Gms.Tasks;
using Android.Locations;
using Android.Support.V4.Content;
using Android.Util;
using Java.Lang;
using Xamarin.Essentials;
using Xamarin.Forms;
using DravoDor.Controls;
using DravoDor.Droid.LocationServices;

using System;
using DravoDor.Droid;

namespace DravoDor.Droid.LocationServices
{
    /// <summary>
    /// Hands the service instance to a client bound in the same process.
    /// </summary>
    public class LocationUpdatesServiceBinder : Binder
    {
        private readonly LocationUpdatesService service;

        public LocationUpdatesServiceBinder(LocationUpdatesService service)
        {
            this.service = service;
        }

        public LocationUpdatesService GetLocationUpdatesService()
        {
            return service;
        }
    }

    /// <summary>
    /// Stores the last known location on Service. A failed task or null result only logs a warning,
    /// and Service must be set before completion.
    /// </summary>
    public class GetLastLocationOnCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        public LocationUpdatesService Service { get; set; }

        public void OnComplete(Task task)
        {
            if (task.IsSuccessful && task.Result != null)
            {
                Service.Location = (Android.Locations.Location)task.Result;
            }
            else
            {
                Android.Util.Log.Warn(Service.Tag, "Failed to get location.");
            }
        }
    }

    public class CustomServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public LocationUpdatesService Service { get; set; }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // Assumes a local binding. Any other binder makes theService null and the next line
            // throws.
            var theService = service as LocationUpdatesServiceBinder;
            Service = theService.GetLocationUpdatesService();
            // Location updates start as soon as the connection is made.
            Service.RequestLocationUpdates();
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Cleared so a disconnected service is not used.
            Service = null;
        }
    }
}
