// Stand-in for the phone (continued): the Xamarin.Forms Android platform's renderers on its screen. Each
// element on screen for which the head exports a renderer gets one, once (given its element as the
// platform does), and the screen shows what the renderer's native view shows: a map's markers, open info
// window and lines, a label's text view; touches go to the renderer's view.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.Gms.Maps;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using MapRenderer = Xamarin.Forms.Maps.Android.MapRenderer;

namespace Phone
{
    public sealed partial class Phone
    {
        readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        // The window's content view: the parent of the renderers' views.
        readonly ViewGroup window = new ViewGroup(Android.App.Application.Context);

        /// <summary>The renderer the head exports for the element, made on first sight; null if there is none.</summary>
        IVisualElementRenderer Renderer(VisualElement element)
        {
            if (renderers.TryGetValue(element, out var renderer))
                return renderer;
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (type == null)
                return null;
            renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Android.App.Application.Context);
            renderers.Add(element, renderer);
            window.AddView((AView)renderer);
            renderer.SetElement(element);
            return renderer;
        }

        string RenderedText(Label label) => (Renderer(label) as LabelRenderer)?.Control?.Text;

        /// <summary>A tap: a touch down and up dispatched to the element's renderer.</summary>
        void Touch(VisualElement element)
        {
            if (Renderer(element) is AView view)
                foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                    view.DispatchTouchEvent(new MotionEvent(action));
        }

        /// <summary>The map as its renderer drew it: the markers (a tap opens one's info window) and the open
        /// info window (a tap clicks it); false if the map has no renderer.</summary>
        bool Markers(Xamarin.Forms.Maps.Map element, StringBuilder text, string pad)
        {
            var map = (Renderer(element) as MapRenderer)?.Control?.Map;
            if (map == null)
                return false;
            text.AppendLine(pad + "map: " + map.Markers.Count + " markers, centre " + element.VisibleRegion?.Center);
            foreach (var marker in map.Markers)
            {
                var icon = marker.Icon == null ? "default" : Android.App.Application.Context.Resources.GetResourceEntryName(marker.Icon.ResourceId);
                text.AppendLine(pad + "  " + Number("tap", _ => marker.ShowInfoWindow()) + " marker: " + marker.Title + " | " + marker.Snippet + " | icon " + icon);
            }
            if (map.InfoWindow != null)
                text.AppendLine(pad + "  " + Number("tap", _ => Click(map)) + " popup: " + string.Join(" / ", Lines(map.InfoWindow)));
            foreach (var line in map.Polylines.Where(l => l.Points.Count > 0))
                text.AppendLine(pad + "  route: " + line.Points.Count + " points, " + At(line.Points[0]) + " to " + At(line.Points[line.Points.Count - 1]));
            return true;
        }

        static string At(Android.Gms.Maps.Model.LatLng point) => string.Format(CultureInfo.InvariantCulture, "{0},{1}", point.Latitude, point.Longitude);

        /// <summary>A tap on the open info window; what the maps app is asked to open shows on screen.</summary>
        void Click(GoogleMap map)
        {
            Xamarin.Essentials.Map.Opened += Show;
            try
            {
                map.ClickInfoWindow();
            }
            finally
            {
                Xamarin.Essentials.Map.Opened -= Show;
            }
        }

        /// <summary>The lines of text a view shows: a horizontal row's texts make one line.</summary>
        static IEnumerable<string> Lines(AView view)
        {
            if (view is TextView t)
                return string.IsNullOrEmpty(t.Text) ? new string[0] : new[] { t.Text };
            if (!(view is ViewGroup group))
                return new string[0];
            var lines = Enumerable.Range(0, group.ChildCount).SelectMany(i => Lines(group.GetChildAt(i))).ToList();
            return group is LinearLayout row && row.Orientation == Orientation.Horizontal && lines.Count > 0 ? new[] { string.Join(" ", lines) } : lines;
        }
    }
}
