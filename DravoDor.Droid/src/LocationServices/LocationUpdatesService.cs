/*
 * Streams device location into the ride check while the service is bound. OnCreate builds the
 * fused-provider client and one callback, then asks once for the last known fix, which
 * GetLastLocationOnCompleteListener stores in Location or logs as a warning. Binding returns
 * LocationUpdatesServiceBinder. CustomServiceConnection unwraps it on connect and starts updates.
 * After that, each fix overwrites Location and is passed with the stored RideId to
 * Settings.CheckRideStatus.
 */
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
    /// Tracks a ride while bound: each fix of the fused provider goes to Settings.CheckRideStatus with the
    /// stored RideId.
    /// </summary>
    public class LocationUpdatesService : Service
    {
        /// <summary>
        /// Created in OnCreate. RequestLocationUpdates and RemoveLocationUpdates dereference it, so
        /// both need OnCreate to have run first.
        /// </summary>
        FusedLocationProviderClient client;
        /// <summary>
        /// The same instance is passed when registering and when removing updates, so the removal
        /// matches that registration.
        /// </summary>
        LocationCallback callback;

        public string Tag => nameof(LocationUpdatesService);
        public Android.Locations.Location Location { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();
            client = Android.Gms.Location.LocationServices.GetFusedLocationProviderClient(this);
            callback = new FixCallback { Service = this };
            // Asynchronous, so Location stays null until this listener or the first update fills
            // it.
            client.LastLocation.AddOnCompleteListener(new GetLastLocationOnCompleteListener { Service = this });
        }

        public override IBinder OnBind(Intent intent) => new LocationUpdatesServiceBinder(this);

        public void RequestLocationUpdates() => client.RequestLocationUpdates(
            new LocationRequest { Priority = LocationRequest.PriorityHighAccuracy, Interval = 10000 }, callback, Looper.MainLooper);

        public void RemoveLocationUpdates() => client.RemoveLocationUpdates(callback);

        class FixCallback : LocationCallback
        {
            public LocationUpdatesService Service;

            public override void OnLocationResult(LocationResult result)
            {
                // LastLocation is the newest fix in the batch. It is stored before being sent, so
                // Location matches the coordinates just reported.
                Service.Location = result.LastLocation;
                DravoDor.Helper.Settings.Current.CheckRideStatus(DravoDor.Helper.Settings.Current.RideId, Service.Location.Latitude, Service.Location.Longitude);
            }
        }
    }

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
            var theService = service as LocationUpdatesServiceBinder;
            Service = theService.GetLocationUpdatesService();
            // Updates start only once the binder arrives, so nothing is tracked before the service
            // is bound.
            Service.RequestLocationUpdates();
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Only clears the reference; this method does not call RemoveLocationUpdates.
            Service = null;
        }
    }
}
