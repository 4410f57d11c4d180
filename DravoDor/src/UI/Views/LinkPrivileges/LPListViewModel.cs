/*
 * Orders the given privilege places by straight-line distance from the user's location, nearest
 * first, and exposes them as LPList.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using DravoDor.UI.Models;
using DravoDor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DravoDor.UI.Views.LinkPrivileges
{
    public class LPListViewModel : BaseViewModel
    {
        public ObservableCollection<LinkPrivilegesDetail> _LPlist = new ObservableCollection<LinkPrivilegesDetail>();

        public LPListViewModel(INavigation navigation, ObservableCollection<LinkPrivilegesDetail> ListLP, Location myLocation) : base(navigation)
        {
            // Coordinates are parsed with the "en" culture so a value like "3.15" reads as a
            // decimal under any device locale; a null or malformed value throws, and the
            // constructor fails.
            CultureInfo provider = new CultureInfo("en");
            var _items = ListLP.Select(thisLP =>
            {
                var location = new Location(double.Parse(thisLP.latitude, provider), double.Parse(thisLP.longitude, provider));
                var distance = (Location.CalculateDistance(location, myLocation, DistanceUnits.Kilometers));
                distance = Math.Round(distance, 1);
                // Writes the label onto the passed-in objects themselves; e.g. 2.46 km rounds to
                // 2.5 and becomes "2.5km".
                thisLP.Distance = distance + "km";
                return new { LP = thisLP, Distance = distance };
            }).ToList();
            // Sorting uses the rounded number, not the label, so 9.5 comes before 10.2.
            LPList = new ObservableCollection<LinkPrivilegesDetail>(_items.OrderBy(x => x.Distance).Select(x => x.LP));
        }

        public ObservableCollection<LinkPrivilegesDetail> LPList
        {
            get { return _LPlist; }
            set
            {
                SetProperty(ref _LPlist, value);
            }
        }
    }
}
