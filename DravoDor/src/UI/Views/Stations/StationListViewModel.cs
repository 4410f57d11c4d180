/*
 * Turns the station details passed in into a list sorted by distance for display. The constructor
 * keeps stations whose volt reading exceeds 1.17 and measures each one's distance in kilometres
 * from the given location. It builds a StationInfo for each kept station. AllStations keeps the
 * full input collection, unfiltered. Both collections are exposed as properties whose setters go
 * through SetProperty.
 */
using System;
using Xamarin.Forms;
using DravoDor.Models;
using DravoDor.ViewModels;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;
using FormsToolkit;
using DravoDor.UI.Models;
using DravoDor.Helper;
using System.Globalization;

namespace DravoDor.UI.Views.Stations
{
    public class StationListViewModel : BaseViewModel
    {
        public ObservableCollection<StationDetail> allStation = new ObservableCollection<StationDetail>();
        public ObservableCollection<StationInfo> _Stationlist = new ObservableCollection<StationInfo>();

        public StationListViewModel(INavigation navigation,ObservableCollection<StationDetail> ListStations,Location myLocation) : base(navigation)
        {
            // The "en" culture makes every parse read '.' as the decimal point, whatever the
            // device locale; a non-numeric volt, lat, lng or capacity throws out of the
            // constructor.
            CultureInfo provider = new CultureInfo("en");
            AllStations = ListStations;
            ObservableCollection<StationInfo> _items = new ObservableCollection<StationInfo>();
            foreach (var thisStation in ListStations)
            {
                if(double.Parse(thisStation.volt, provider) > 1.17)
                {
                    var location = new Location(double.Parse(thisStation.lat, provider), double.Parse(thisStation.lng, provider));
                    var distance = (Location.CalculateDistance(location, myLocation, DistanceUnits.Kilometers));
                    // Rounded to one decimal, e.g. 2.347 km becomes 2.3 and is shown as "2.3km".
                    distance = Math.Round(distance, 1);

                    // StationTotalDocks reformats capacity through int.Parse, so "020" becomes
                    // "20", while capacity itself keeps the raw text.
                    StationInfo stationItem = new StationInfo
                    {
                        capacity = thisStation.capacity,
                        StationName = thisStation.name,
                        StationCurrentBike = thisStation.availbike ?? "",
                        StationTotalDocks = int.Parse(thisStation.capacity, provider).ToString() ?? "",
                        StationID = thisStation.StId,
                        StationDistance = distance + "km",
                        Distance = distance,
                        lat = thisStation.lat,
                        lng = thisStation.lng
                    };

                    _items.Add(stationItem);
                }

            }
            // OrderBy is stable, so stations at the same rounded distance keep their input order.
            StationsList = new System.Collections.ObjectModel.ObservableCollection<StationInfo>(_items.OrderBy(x => x.Distance));
        }


        public ObservableCollection<StationDetail> AllStations
        {
            get { return allStation; }
            set
            {
                SetProperty(ref allStation, value);
            }
        }

        public ObservableCollection<StationInfo> StationsList
        {
            get { return _Stationlist; }
            set
            {
                SetProperty(ref _Stationlist, value);
            }
        }
    }

    /// <summary>
    /// Display row for one station; Distance holds the numeric value used for sorting, and
    /// StationDistance holds the text shown.
    /// </summary>
    public class StationInfo : BaseDataObject
    {
        public string StationID { get; set; }
        public string StationName { get; set; }
        public string lng { get; set; }
        public string lat { get; set; }
        public string capacity { get; set; }
        public string StationCurrentBike { get; set; }
        public string StationTotalDocks { get; set; }
        public string StationDistance { get; set; }
        public double Distance { get; set; }
        public string volt { get; set; }
        
    }

}
