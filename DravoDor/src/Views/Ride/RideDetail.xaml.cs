/*
 * Shows one ride's details, bound to the view model passed in, and draws that ride's route on a
 * map. The constructor stores the ride on the view model and sets the title, navigation bar and an
 * optional cancel button. Each time the page appears it subscribes to the view model's property
 * changes, then asks it to load the route by order number. When the view model announces new route
 * data, the handler redraws the line and fits the map to it. The subscription is dropped when the
 * page disappears.
 */
using DravoDor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravoDor;
using DravoDor.Models;
using FFImageLoading.Forms;
using System;
using System.Linq;
using Xamarin.Forms.Maps;

namespace DravoDor.Views.Ride
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RideDetail : ContentPage
    {

        private MyRidesViewModel vm;
        public string RideId { get; set; }
        // The route's coordinates arrive as strings with '.' decimals, as on MainPage.
        System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("en");

        public RideDetail(MyRidesViewModel vmd, MyRideDetail mRideDetail, string mTitle="" , bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            
            BindingContext = vm = vmd;

            // OnAppearing later reads this ride's orderno to load its route.
            vm.CurrentRideDetail = mRideDetail;


            if (mTitle != "")
                Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // The cancel button is added only when the navigation bar stays visible.
            if (showClose && showBar)
            {
                var cancelButton = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () =>
                    {

                        await Navigation.PopModalAsync();
                    })
                };

                ToolbarItems.Add(cancelButton);
                // iOS shows the button as text; other platforms also get an icon.
                if (Device.OS != TargetPlatform.iOS)
                    cancelButton.Icon = "toolbar_close.png";
            }
        }

        protected override void OnAppearing()
        {
            // Subscribing before Execute lets the handler catch a route raised during the command
            // itself.
            vm.PropertyChanged += Vm_PropertyChanged;
            vm.LoadRideRouteCommand.Execute(vm.CurrentRideDetail.orderno);
            base.OnAppearing();
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // A loaded route replaces the drawn one: its points in order as one line, and the
                // map moved to show them all. A route with no points draws nothing.
                if (e.PropertyName == "RideRouteDetail")
                {
                    customMap.MapElements.Clear();
                    var route = new Polyline();
                    foreach (RideRouteDetail point in vm.RideRouteDetail)
                        route.Geopath.Add(new Position(double.Parse(point.latitude, culture), double.Parse(point.longitude, culture)));
                    if (route.Geopath.Count == 0)
                        return;
                    customMap.MapElements.Add(route);
                    double south = route.Geopath.Min(p => p.Latitude), north = route.Geopath.Max(p => p.Latitude);
                    double west = route.Geopath.Min(p => p.Longitude), east = route.Geopath.Max(p => p.Longitude);
                    // For latitudes 45.80 to 45.82, the centre is 45.81 and the span is 0.025. The
                    // 0.005 pad also gives a one-point route a nonzero span.
                    customMap.MoveToRegion(new MapSpan(new Position((south + north) / 2, (west + east) / 2), north - south + 0.005, east - west + 0.005));
                }
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnDisappearing()
        {
            // Pairs with OnAppearing, so repeated appearances don't stack handlers.
            vm.PropertyChanged -= Vm_PropertyChanged;
            base.OnDisappearing();
        }

        /// <summary>
        /// Closes the modal the same way the cancel button does.
        /// </summary>
        async void ClosePage()
        {
            await Navigation.PopModalAsync();
        }

    }
}
