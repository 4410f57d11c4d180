// Stand-in for the Android framework and Google Play services types the head's services use (Mono.Android,
// Xamarin.GooglePlayServices.Location/Tasks): intents, bound services, the fused location provider and its
// tasks, the log. Plain: the phone stand-in plays the system; its GPS (the gps command) is the provider's
// only source of fixes, which go to the registered callbacks on their looper.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Content
{
    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, OS.IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className)
        {
            PackageName = package;
            ClassName = className;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action, Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }
        public Intent(Context packageContext, Type type) => Class = type;

        public string Action { get; }
        public Net.Uri Data { get; }
        /// <summary>The class an explicit intent names.</summary>
        internal Type Class { get; }

        public Intent PutExtra(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;

        /// <summary>What a phone would open, e.g. "intent android.intent.action.DIAL tel:123".</summary>
        public override string ToString() => "intent " + string.Join(" ", new[] { Action, Class?.Name, Data?.ToString() }
            .Where(s => s != null).Concat(extras.Select(e => e.Key + "=" + e.Value)));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    /// <summary>A service; Context.BindService creates it and asks it for its binder.</summary>
    public abstract class Service : Content.Context
    {
        public virtual void OnCreate() { }
        public abstract OS.IBinder OnBind(Content.Intent intent);
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

namespace Android.Util
{
    /// <summary>The log (logcat): written to the debug output, not to the screen.</summary>
    public static class Log
    {
        public static void Warn(string tag, string msg) => System.Diagnostics.Debug.WriteLine("W/" + tag + ": " + msg);
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>The head imports this namespace; nothing in it is called.</summary>
    public static class ContextCompat
    {
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>A finished task: the stand-in's provider answers at once and does not fail.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result) => Result = result;

        public bool IsSuccessful => true;
        public Java.Lang.Object Result { get; }

        /// <summary>The listener hears of the result on the main thread.</summary>
        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            OS.Looper.MainLooper.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Content.Context context) => new FusedLocationProviderClient();
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;

        public int Priority { get; set; }
        public long Interval { get; set; }
    }

    public class LocationResult : Java.Lang.Object
    {
        internal LocationResult(global::Android.Locations.Location location) => LastLocation = location;

        public global::Android.Locations.Location LastLocation { get; }
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
    }

    /// <summary>
    /// The device's fused provider: each position the device reports (DeviceMoved) is its last location
    /// and goes to every registered callback on the looper it was registered with.
    /// </summary>
    public class FusedLocationProviderClient : Java.Lang.Object
    {
        static readonly object gate = new object();
        static readonly Dictionary<LocationCallback, OS.Looper> callbacks = new Dictionary<LocationCallback, OS.Looper>();
        static global::Android.Locations.Location last;

        public Tasks.Task LastLocation
        {
            get { lock (gate) return new Tasks.Task(last); }
        }

        public Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, OS.Looper looper)
        {
            lock (gate)
                callbacks[callback] = looper;
            return new Tasks.Task(null);
        }

        public Tasks.Task RemoveLocationUpdates(LocationCallback callback)
        {
            lock (gate)
                callbacks.Remove(callback);
            return new Tasks.Task(null);
        }

        /// <summary>The device's GPS has a new fix (the phone stand-in's gps command).</summary>
        public static void DeviceMoved(double latitude, double longitude)
        {
            var fix = new global::Android.Locations.Location("fused") { Latitude = latitude, Longitude = longitude };
            lock (gate)
            {
                last = fix;
                foreach (var c in callbacks)
                    c.Value.Post(() => c.Key.OnLocationResult(new LocationResult(fix)));
            }
        }
    }
}
