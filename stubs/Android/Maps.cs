// Stand-in for Google Play services' maps (Xamarin.GooglePlayServices.Maps) and Xamarin.Forms.Maps.Android's
// MapRenderer: a map keeps the markers and polylines added to it and the info window opened on one of them,
// whose view comes from the map's info-window adapter. The renderer makes the element's pins into markers
// through CreateMarker and its polylines into the map's polylines. Nothing is drawn: the phone stand-in
// shows the markers and lines and plays the taps.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        readonly List<Marker> markers = new List<Marker>();
        readonly List<Polyline> polylines = new List<Polyline>();
        IInfoWindowAdapter adapter;
        Marker infoWindowMarker;

        public interface IInfoWindowAdapter
        {
            Views.View GetInfoContents(Marker marker);
            Views.View GetInfoWindow(Marker marker);
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) => Marker = marker;

            public Marker Marker { get; }
        }

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        /// <summary>The markers on the map, in the order they were added.</summary>
        public IReadOnlyList<Marker> Markers => markers;

        /// <summary>The view of the open info window; null when none is open (or no adapter makes one).</summary>
        public Views.View InfoWindow { get; private set; }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => this.adapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            markers.Add(marker);
            return marker;
        }

        /// <summary>The lines on the map, in the order they were added.</summary>
        public IReadOnlyList<Polyline> Polylines => polylines;

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(options);
            polylines.Add(polyline);
            return polyline;
        }

        public void Clear()
        {
            markers.Clear();
            polylines.Clear();
            InfoWindow = null;
            infoWindowMarker = null;
        }

        internal void ShowInfoWindow(Marker marker)
        {
            infoWindowMarker = marker;
            InfoWindow = adapter?.GetInfoWindow(marker) ?? adapter?.GetInfoContents(marker);
        }

        /// <summary>A tap on the open info window.</summary>
        public void ClickInfoWindow() => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(infoWindowMarker));
    }

    public class MapView : Views.ViewGroup
    {
        public MapView(Content.Context context) : base(context)
        {
        }

        /// <summary>The map this view shows.</summary>
        public GoogleMap Map { get; } = new GoogleMap();

        /// <summary>The map is ready at once here, so the callback hears of it right away.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => callback.OnMapReady(Map);
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId) => ResourceId = resourceId;

        /// <summary>The drawable the icon is made from.</summary>
        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();

        public PolylineOptions Add(LatLng point)
        {
            Points.Add(point);
            return this;
        }
    }

    public sealed class Polyline : Java.Lang.Object
    {
        internal Polyline(PolylineOptions options) => Points = options.Points.ToArray();

        public IList<LatLng> Points { get; }
    }

    public sealed class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }
        /// <summary>The marker's icon; null for the map's default marker.</summary>
        public BitmapDescriptor Icon { get; }

        public void ShowInfoWindow() => map.ShowInfoWindow(this);
    }
}

namespace Xamarin.Forms.Maps.Android
{
    using global::Android.Gms.Maps;
    using Xamarin.Forms.Platform.Android;

    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        protected GoogleMap NativeMap;

        public MapRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                e.OldElement.Pins.CollectionChanged -= OnContentChanged;
                e.OldElement.MapElements.CollectionChanged -= OnContentChanged;
                NativeMap = null;
            }
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new MapView(Context));
                e.NewElement.Pins.CollectionChanged += OnContentChanged;
                e.NewElement.MapElements.CollectionChanged += OnContentChanged;
                Control.GetMapAsync(this);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            OnMapReady(map);
        }

        /// <summary>The map is ready: the pins become its markers.</summary>
        protected virtual void OnMapReady(GoogleMap map) => AddMarkers();

        void OnContentChanged(object sender, NotifyCollectionChangedEventArgs e) => AddMarkers();

        // The markers are the element's pins as CreateMarker makes them, and the lines its polylines, made
        // again when the pins or the elements change.
        void AddMarkers()
        {
            if (NativeMap == null)
                return;
            NativeMap.Clear();
            foreach (var pin in Element.Pins)
                NativeMap.AddMarker(CreateMarker(pin));
            foreach (var line in Element.MapElements.OfType<Xamarin.Forms.Maps.Polyline>())
            {
                var options = new PolylineOptions();
                foreach (var position in line.Geopath)
                    options.Add(new LatLng(position.Latitude, position.Longitude));
                NativeMap.AddPolyline(options);
            }
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions()
            .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);
    }
}
