// Stand-in for Xamarin.Forms.Maps' Map, Pin and map elements (the polyline); the package is not served
// here. The map keeps its pins, its elements and the region it was last moved to; drawing is left to a
// renderer.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>The platform marker's id; the app also stores its own text here.</summary>
        public object MarkerId { get; set; }
    }

    /// <summary>A shape drawn on the map.</summary>
    public abstract class MapElement : Element
    {
    }

    /// <summary>A line through its positions, in order.</summary>
    public class Polyline : MapElement
    {
        public IList<Position> Geopath { get; } = new List<Position>();
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty VisibleRegionProperty =
            BindableProperty.Create(nameof(VisibleRegion), typeof(MapSpan), typeof(Map), null);

        private readonly ObservableCollection<Pin> pins = new ObservableCollection<Pin>();
        private readonly ObservableCollection<MapElement> mapElements = new ObservableCollection<MapElement>();

        public Map()
        {
        }

        public Map(MapSpan region) : this()
        {
            MoveToRegion(region);
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public ObservableCollection<Pin> Pins => pins;

        public ObservableCollection<MapElement> MapElements => mapElements;

        /// <summary>The region the map shows (here: the one it was last moved to).</summary>
        public MapSpan VisibleRegion
        {
            get => (MapSpan)GetValue(VisibleRegionProperty);
            private set => SetValue(VisibleRegionProperty, value);
        }

        /// <summary>The region of the last MoveToRegion call.</summary>
        public MapSpan LastMoveToRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null) throw new System.ArgumentNullException(nameof(mapSpan));
            LastMoveToRegion = mapSpan;
            OnPropertyChanged(nameof(LastMoveToRegion));
            VisibleRegion = mapSpan;
        }
    }
}
