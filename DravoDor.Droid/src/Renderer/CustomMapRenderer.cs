/*
 * Draws the map's markers and their info windows on Android. Each pin's Address becomes the marker
 * snippet, a '|'-separated string whose field 0 is the kind (Station, LP or MyLocation). For
 * stations, field 1 is available bikes, field 2 total docks and field 3 a numeric status.
 * CreateMarker picks the icon from the label and these fields, and GetInfoContents picks a layout
 * and fills it from the same fields. A click on the info window starts navigation to the pin
 * unless it is the user's own location. Markers are traced back to pins by exact position across
 * the three lists taken from the CustomMap in OnElementChanged.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Java.Lang;
using DravoDor.Controls;
using DravoDor.Droid.Renderer;
using DravoDor.Helper;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace DravoDor.Droid.Renderer
{
    /// <summary>
    /// Acts as its own info-window adapter, registered in OnMapReady.
    /// </summary>
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// References to the forms map's pin lists, replaced whenever a new element is attached and
        /// searched by GetCustomPin in the order custom, link privilege, location.
        /// </summary>
        private List<CustomPin> customPins;
        private List<CustomPin> LinkPrivilegePins;
        private List<CustomPin> LocationPins;
        private CustomMap formsMap;
        public CustomMapRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// Returning null keeps the default info-window frame, so the map then asks GetInfoContents
        /// for the inner view.
        /// </summary>
        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            // The click handler is attached in OnMapReady, so the old element's subscription is
            // dropped here before another map is bound.
            if (e.OldElement != null)
            {
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                formsMap = (CustomMap)e.NewElement;
                customPins = formsMap.CustomPins;
                LocationPins = formsMap.MyLocationPin;
                LinkPrivilegePins = formsMap.LinkPrivilegePins;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            // Attached after base.OnMapReady so the native map is in place. The adapter set next
            // routes every marker's info window through this class.
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.SetInfoWindowAdapter(this);
        }

        private void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            // Throws when the marker's position matches no pin in any list, so every marker shown
            // must come from one of the three lists.
            var customPin = GetCustomPin(e.Marker);
            if (customPin == null)
            {
                throw new System.Exception("Custom pin not found");
            }

            // Field 0 of the snippet is the pin kind; MyLocation pins are not navigation targets.
            string type = e.Marker.Snippet.Split('|')[0];

            if (type == "MyLocation")
            {
                return;
            }
            // Uses the stored pin's Position, which equals the marker's coordinates by the way
            // GetCustomPin matched it.
            DravoDor.Helper.Settings.Current.GotoMap(customPin.Position.Latitude, customPin.Position.Longitude);
        }
        public Android.Views.View GetInfoContents(Marker marker)
        {
            // If the service cannot be obtained, null is returned and the map shows its default
            // content.
            var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            if (inflater != null)
            {
                Android.Views.View view;

                var snippet = marker.Snippet;
                // Split once for the field reads below; both the layout choice and the switch key
                // on field 0.
                var rt = snippet.Split('|');

                // The pin itself is not read further. This call only enforces that the marker is
                // known, throwing otherwise.
                var customPin = GetCustomPin(marker);
                if (customPin == null)
                {
                    throw new System.Exception("Custom pin not found");
                }

                string type = marker.Snippet.Split('|')[0];

                if (type == "MyLocation")
                {
                    view = inflater.Inflate(Resource.Layout.MarkerView_MyLocation, null);
                }
                else if (type == "LP")
                {
                    view = inflater.Inflate(Resource.Layout.MarkerView_LP, null);
                }
                else
                {
                    // Status below 1.17 means maintenance. A non-LP, non-MyLocation snippet with
                    // fewer than four fields or a non-numeric status gets the station layout, as
                    // CreateMarker gives it the generic icon.
                    if (rt.Length > 3 && double.TryParse(rt[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double status) && status < 1.17)
                    {
                        // For "Station|4|12|1.0", status 1.0 is below 1.17, so this layout is
                        // chosen; "Station|4|12|2" gets the plain station layout instead.
                        view = inflater.Inflate(Resource.Layout.MarkerView_Station_Maintenance, null);
                    }
                    else
                    {
                        view = inflater.Inflate(Resource.Layout.MarkerView_Station, null);
                    }
                }

                // A layout may lack some of these views, hence the null checks before writing
                // captions.
                var textTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
                var listLeft = view.FindViewById<TextView>(Resource.Id.lstLeft);
                var listRight = view.FindViewById<TextView>(Resource.Id.lstRight);
                var leftValues = view.FindViewById<TextView>(Resource.Id.leftvalues);
                var rightValues = view.FindViewById<TextView>(Resource.Id.rightValues);


                // Any failure below is swallowed, for example a station snippet with fewer than
                // four fields making rt[3] throw. The view is then returned with whatever text was
                // already set.
                try
                {
                    switch (rt[0])
                    {
                        // Only Station, MyLocation and LP fill text; any other kind keeps the
                        // inflated layout's own text.
                        case "Station":
                            if (double.Parse(rt[3], CultureInfo.InvariantCulture) < 1.17)
                            {
                                if(textTitle != null)
                                    textTitle.Text = marker.Title;
                                if (listLeft != null)
                                {
                                    listLeft.Text = "";
                                    rightValues.Text = "Station Under Maintenance";
                                }
                                if (listRight != null)
                                {
                                    listRight.Text = "";
                                    leftValues.Text = "We are sorry for the inconvenience caused.";
                                }
                            }
                            else
                            {
                                if (textTitle != null)
                                    textTitle.Text = marker.Title;
                                if (listLeft != null)
                                {
                                    // Each caption is paired with the value view on the opposite
                                    // side: Total Dock shows field 2 in rightValues, and Available
                                    // Bike shows field 1 in leftValues. For "Station|4|12|2" that
                                    // shows 12 docks and 4 bikes.
                                    listLeft.Text = "Total Dock:";
                                    rightValues.Text = rt[2];
                                }
                                if (listRight != null)
                                {
                                    listRight.Text = "Available Bike:";
                                    leftValues.Text = rt[1];
                                }
                            }
                            break;
                        case "MyLocation":
                            if (textTitle != null)
                                textTitle.Text = marker.Title;
                            // For MyLocation, field 1 is shown as it stands.
                            if (listLeft != null)
                                listLeft.Text = rt[1];
                            break;
                        case "LP":
                            if (textTitle != null)
                                textTitle.Text = "Link Privileges:";
                            if (listLeft != null)
                            {
                                listLeft.Text = "";
                                // "Link Privilege: Harbour" becomes "Harbour".
                                rightValues.Text = marker.Title.Replace("Link Privilege: ", "");
                            }
                            if (listRight != null)
                            {
                                listRight.Text = "Promotion:";
                                // For LP pins, field 2 holds the promotion text.
                                leftValues.Text = rt[2];
                            }
                            break;
                    }
                }
                catch(System.Exception ex)
                {

                }
                return view;
            }
            return null;
        }

        /// <summary>
        /// Label checks come first: "My Location" and then "Link Privilege" pick fixed icons.
        /// Otherwise a status below 1.17 gives the maintenance icon, and a whole available-bike
        /// count from 0 to 20 picks one of the numbered pin drawables.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var marker = new MarkerOptions();
            
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            // The Address becomes the snippet, which is how GetInfoContents and the click handler
            // later read its fields.
            marker.SetSnippet(pin.Address);

            if (pin.Label.IndexOf("My Location") >= 0)
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.location_small));
            }
            else if (pin.Label.IndexOf("Link Privilege") >= 0)
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.PL));
            }
            else
            {
                try
                {
                    string[] rt = pin.Address.Split('|');
                    // Parsed with the current culture, whereas status below uses the invariant
                    // culture.
                    double availableBikes = double.Parse(rt[1]);
                    // A missing field or unparsable number throws here and lands in the catch,
                    // which sets the generic pin icon.
                    double status = double.Parse(rt[3], CultureInfo.InvariantCulture);

                    if (status < 1.17)
                    {
                        marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.maintenance));
                    }
                    else
                    {
                        // Switching on a double compares exactly, so only whole counts from 0 to
                        // 20 match. A value such as 21 or 2.5 matches no case, no icon is set, and
                        // the default marker is left.
                        switch (availableBikes)
                        {
                            case 0:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_1));
                                break;
                            case 1:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_1_2));
                                break;
                            case 2:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_2));
                                break;
                            case 3:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_3));
                                break;
                            case 4:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_4));
                                break;
                            case 5:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_5));
                                break;
                            case 6:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_6));
                                break;
                            case 7:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_7));
                                break;
                            case 8:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_8));
                                break;
                            case 9:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_9));
                                break;
                            case 10:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_1_7));
                                break;
                            case 11:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_1_8));
                                break;
                            case 12:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_1_9));
                                break;
                            case 13:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_2_10));
                                break;
                            case 14:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_2_11));
                                break;
                            case 15:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_2_5));
                                break;
                            case 16:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_2_6));
                                break;
                            case 17:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_2_7));
                                break;
                            case 18:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_2_8));
                                break;
                            case 19:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_2_9));
                                break;
                            case 20:
                                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50_3_9));
                                break;
                        }
                    }
                }
                catch(System.Exception ex)
                {
                    // Reached for snippets with fewer than four fields or non-numeric values, for
                    // example "Station|n/a|10|2".
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.pin_50X50));
                }
            }

            return marker;
        }

        /// <summary>
        /// Matches on exact Position equality with the marker's coordinates. The first hit in
        /// customPins, then LinkPrivilegePins, then LocationPins wins, and null means no list holds
        /// that position.
        /// </summary>
        private CustomPin GetCustomPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in customPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }

            foreach (var pin in LinkPrivilegePins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }

            foreach (var pin in LocationPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }
    }
}
