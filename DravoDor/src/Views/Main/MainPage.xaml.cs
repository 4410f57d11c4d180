/*
 * Shows a map of stations and link-privilege places and keeps its pins in step with the view model
 * and with app-wide MessagingService messages. The constructor builds the view model, adds toolbar
 * items and subscribes to each message after first unsubscribing that name, so a rebuilt page
 * holds one handler per message. Station pins are rebuilt from vm.AllStations on a station change
 * or a layer toggle, then customMap.MyLocationPin and customMap.LinkPrivilegePins are re-added,
 * with the layers gated by vm.ShowStation and vm.ShowLP. OnAppearing hooks PropertyChanged, starts
 * loads and runs a two-second polling timer, which OnDisappearing stops.
 */
using CarouselView.FormsPlugin.Abstractions;
using FormsToolkit;
using DravoDor.Controls;
using DravoDor.Helper;
using DravoDor.Models;
using DravoDor.UI.Models;
using DravoDor.UI.Views.LinkPrivileges;
using DravoDor.UI.Views.Stations;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Main
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Gate read by the polling timer: set true in OnAppearing and false in OnDisappearing, and
        /// a tick that sees false returns false, which ends that timer.
        /// </summary>
        bool StartTimer = false;
        /// <summary>
        /// Generation counter: each OnAppearing increments it, and a timer keeps running only while
        /// its captured number still equals this value.
        /// </summary>
        int TimerCount = 0;
        /// <summary>
        /// The one view model, also the BindingContext; every message handler below reads it when
        /// the message arrives.
        /// </summary>
        MainPageViewModel vm;
        /// <summary>
        /// Every double.Parse of coordinates and voltage uses this culture, so "." is read as the
        /// decimal separator whatever the device locale.
        /// </summary>
        System.Globalization.CultureInfo culture= new System.Globalization.CultureInfo("en");

        public MainPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                btnMenu.Margin = new Thickness(10, 40, 10, 10);
                pnlCheckbox.Margin = new Thickness(10, 40, 10, 10);
            }
            // The view model gets this page's Navigation, and the XAML bindings and the code below
            // share this one instance.
            BindingContext = vm = new MainPageViewModel(Navigation);

            NavigationPage.SetHasNavigationBar(this, false);
            // Opens the station list modally inside an ElneTorNavigationPage, the same thing the
            // ShowStationList message does.
            ToolbarItem tiStations = new ToolbarItem
            {
                Text = "List Stations",
                Command = new Command(async () =>
                {
                    // The list receives vm.AllStations as it is at tap time, plus the latitude and
                    // longitude stored in Settings.Current.
                    ElneTorNavigationPage StationList = new ElneTorNavigationPage(new StationList(vm.AllStations, Settings.Current.Latitude, Settings.Current.Longitude, "Stations List",true,true));
                    await Navigation.PushModalAsync(StationList);
                })
            };

            // Same pattern as the station item, but for vm.AllLP and LPList.
            ToolbarItem tiLinkPrivileges = new ToolbarItem
            {
                Text = "Link Privileges",
                Command = new Command(async () =>
                {
                    ElneTorNavigationPage LinkPrivilegesList = new ElneTorNavigationPage(new LPList(vm.AllLP, Settings.Current.Latitude, Settings.Current.Longitude, "Link Privileges List", true,true));
                    await Navigation.PushModalAsync(LinkPrivilegesList);
                })
            };

            this.ToolbarItems.Add(tiStations);
            this.ToolbarItems.Add(tiLinkPrivileges);

            // Icons are set only off iOS, so on iOS these items show their text.
            if (Device.OS != TargetPlatform.iOS)
            {
                tiStations.Icon = "Station_legend_40x40.png";
                tiLinkPrivileges.Icon = "LinkPrivilege_legend_40x40.png";
            }

            // Starting view with a 0.3-mile radius; it holds until a GoToLocation or
            // PositionChanged message moves the map.
            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(5.421512, 100.341369), Distance.FromMiles(0.3)));

            // The results list reads vm.AllResult directly rather than through a binding.
            AllResults.ItemsSource = vm.AllResult;

            MessagingService.Current.Unsubscribe("ShowStationList");
            MessagingService.Current.Subscribe("ShowStationList", async (m) =>
            {
               ElneTorNavigationPage StationList = new ElneTorNavigationPage(new StationList(vm.AllStations, Settings.Current.Latitude, Settings.Current.Longitude, "Stations List",true,true));
               await Navigation.PushModalAsync(StationList);
            });

            MessagingService.Current.Unsubscribe("ShowLPList");
            MessagingService.Current.Subscribe("ShowLPList", async (m) =>
            {
                ElneTorNavigationPage LinkPrivilegesList = new ElneTorNavigationPage(new LPList(vm.AllLP, Settings.Current.Latitude, Settings.Current.Longitude, "Link Privileges List",true,true));
                await Navigation.PushModalAsync(LinkPrivilegesList);
            });

            MessagingService.Current.Unsubscribe<Position>("GoToLocation");
            // Recentres on the Position carried by the message, with the same 0.3-mile radius used
            // everywhere on this page.
            MessagingService.Current.Subscribe<Position>("GoToLocation", (m, args) => {
                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(args, Distance.FromMiles(0.3)));
            });

            MessagingService.Current.Unsubscribe("BikeUnlocked");
            // An unlock triggers an immediate ride-status load with false, the same call the timer
            // makes every two seconds during a ride.
            MessagingService.Current.Subscribe("BikeUnlocked", (m) => {
               
                if (vm != null)
                {
                    vm.LoadPOSTRideStatusCommand.Execute(false);
                }
            });



            MessagingService.Current.Unsubscribe("PositionChanged");
            // Two separate try blocks: a failing address lookup skips the AddressChanged message
            // but still lets the location pin move.
            MessagingService.Current.Subscribe("PositionChanged", async (m) =>
            {
                try
                {
                    // AddressChanged is sent only after this await completes without throwing.
                    await vm.ExecuteLocationAddress();
                    MessagingService.Current.SendMessage("AddressChanged");
                }catch(Exception ex)
                {

                }
                try
                {
                    // Off iOS the pin address carries a "MyLocation|" prefix, and on iOS it is the
                    // plain address; the CustomPin Tag always keeps the prefixed form.
                    string strAddress = "MyLocation|" + Settings.Current.CurrentAddress;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        strAddress = Settings.Current.CurrentAddress;
                    }
                    // The plain Pin goes into customMap.Pins; the CustomPin below is kept in
                    // MyLocationPin so later pin rebuilds can add it back.
                    var pin1 = new Pin()
                    {
                        Position = new Position(Settings.Current.Latitude, Settings.Current.Longitude),
                        Label = "My Location",
                        Type = PinType.Place,
                        MarkerId = "MyLocation",
                        Address = strAddress
                    };
                    var pin = new CustomPin()
                    {
                        Position = new Position(Settings.Current.Latitude, Settings.Current.Longitude),
                        Label = "My Location",
                        Type = PinType.Place,
                        MarkerId = "MyLocation",
                        Address = strAddress,
                        Tag = "MyLocation|" + Settings.Current.CurrentAddress
                    };
                    // Finds the first pin labelled "My Location" by index and removes it; the loop
                    // breaks right after, so enumeration does not continue over the changed
                    // collection and at most one pin is removed per message.
                    int i = 0;

                    foreach (Pin p in customMap.Pins)
                    {
                        if (p.Label == "My Location")
                        {

                            customMap.Pins.RemoveAt(i);
                            break;
                        }
                        i++;
                    }


                    // After this MyLocationPin holds exactly one pin, the newest location.
                    customMap.MyLocationPin.Clear();
                    customMap.MyLocationPin.Add(pin);
                    customMap.Pins.Add(pin1);
                    // Every position update also recentres the map on the new location.
                    customMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Settings.Current.Latitude, Settings.Current.Longitude), Distance.FromMiles(0.3)));
                }
                catch (Exception ex)
                {
                }
            });

            MessagingService.Current.Unsubscribe<PackagePurchaseDetail>("PackagePurchased");
            // The purchase detail is not read; package data and profile are both reloaded with an
            // empty-string parameter.
            MessagingService.Current.Subscribe<PackagePurchaseDetail>("PackagePurchased", (s, pDetail) => {
                vm.LoadPOSTCommand.Execute("");
                vm.LoadPOSTMyProfileCommand.Execute("");
            });


            MessagingService.Current.Unsubscribe("PackageCleared");
            // Clearing a package reloads only the package data, not the profile.
            MessagingService.Current.Subscribe("PackageCleared", (s) => {
                vm.LoadPOSTCommand.Execute("");
            });

            MessagingService.Current.Unsubscribe<bool>("ShowStationPin");
            // The bool payload is not read; which layers are drawn comes from vm.ShowStation and
            // vm.ShowLP.
            MessagingService.Current.Subscribe<bool>("ShowStationPin", (s, args) => {

                // Both pin lists are emptied and station pins are recreated, while MyLocationPin
                // and LinkPrivilegePins keep their pins and are added back below.
                customMap.Pins.Clear();
                customMap.CustomPins.Clear();
                if (vm.ShowStation)
                {
                    foreach (StationDetail station in vm.AllStations)
                    {
                        // For availbike 3, capacity 10 and volt "12.1" this gives
                        // "Station|3|10|12.1" off iOS and "Dock: 10  Bike: 3" on iOS.
                        string strAdress = "Station|" + station.availbike + "|" + station.capacity + "|" + station.volt;
                        if (Device.RuntimePlatform == Device.iOS)
                            strAdress = "Dock: " + station.capacity + "  Bike: " + station.availbike;
                        // Stations whose volt is 0.5 or less are not drawn, e.g. "0.4" is skipped
                        // and "12.1" is shown; a volt that does not parse throws FormatException,
                        // stopping the rebuild with only the pins added so far.
                        if (double.Parse(station.volt, culture) > 0.5)
                        {
                            var pin = new CustomPin
                            {
                                Type = PinType.Place,
                                Position = new Position(double.Parse(station.lat, culture), double.Parse(station.lng, culture)),
                                Label = "Station #" + station.StId + ": " + station.name,
                                Address = strAdress,
                                MarkerId = "ElneTor " + station.StId,
                                Url = "",
                                Tag = "Station|" + station.availbike + "|" + station.capacity + "|" + station.volt
                            };
                            var pin1 = new Pin
                            {
                                Position = new Position(double.Parse(station.lat, culture), double.Parse(station.lng, culture)),
                                Label = "(" + station.StId + ") " + station.name,
                                Type = PinType.Place
                            };
                            // Each station CustomPin goes into both Pins and CustomPins.
                            customMap.Pins.Add(pin);
                            customMap.CustomPins.Add(pin);
                        }
                    }
                }
                // The my-location pin is added after the stations whatever the toggles are.
                foreach (CustomPin cPin in customMap.MyLocationPin)
                {
                    customMap.Pins.Add(cPin);
                }
                // Link-privilege pins are not rebuilt here; the ones made at the last AllLP change
                // are reused.
                if (vm.ShowLP)
                {
                    foreach (CustomPin cPin in customMap.LinkPrivilegePins)
                    {
                        customMap.Pins.Add(cPin);
                    }
                }
            });


            MessagingService.Current.Unsubscribe<bool>("ShowLPPin");
            // Same rebuild as the ShowStationPin handler, so either toggle redraws both layers
            // from the current flags.
            MessagingService.Current.Subscribe<bool>("ShowLPPin", (s, args) => {

                customMap.Pins.Clear();
                customMap.CustomPins.Clear();
                if (vm.ShowStation)
                {
                    foreach (StationDetail station in vm.AllStations)
                    {
                        string strAdress = "Station|" + station.availbike + "|" + station.capacity + "|" + station.volt;
                        if (Device.RuntimePlatform == Device.iOS)
                            strAdress = "Dock: " + station.capacity + "  Bike: " + station.availbike;
                        // Same 0.5 voltage threshold as in the ShowStationPin handler.
                        if (double.Parse(station.volt, culture) > 0.5)
                        {
                            var pin = new CustomPin
                            {
                                Type = PinType.Place,
                                Position = new Position(double.Parse(station.lat, culture), double.Parse(station.lng, culture)),
                                Label = "Station #" + station.StId + ": " + station.name,
                                Address = strAdress,
                                MarkerId = "ElneTor " + station.StId,
                                Url = "",
                                Tag = "Station|" + station.availbike + "|" + station.capacity + "|" + station.volt
                            };
                            var pin1 = new Pin
                            {
                                Position = new Position(double.Parse(station.lat, culture), double.Parse(station.lng, culture)),
                                Label = "(" + station.StId + ") " + station.name,
                                Type = PinType.Place
                            };
                            customMap.Pins.Add(pin);
                            customMap.CustomPins.Add(pin);
                        }
                    }
                }
                foreach (CustomPin cPin in customMap.MyLocationPin)
                {
                    customMap.Pins.Add(cPin);
                }
                if (vm.ShowLP)
                {
                    foreach (CustomPin cPin in customMap.LinkPrivilegePins)
                    {
                        customMap.Pins.Add(cPin);
                    }
                }
            });

            MessagingService.Current.Unsubscribe<string>("BackgroundLocationChanged");
            // The handler is empty, so this message currently has no effect on the page.
            MessagingService.Current.Subscribe<string>("BackgroundLocationChanged", (s, location) =>
            {
            });
        }

        protected override void OnAppearing()
        {

            // Attached here and detached in OnDisappearing, so each appearance pairs one add with
            // one remove and the handler never runs twice per change.
            vm.PropertyChanged += Vm_PropertyChanged;

            // Stations reload on every appearance; the AllStations change then rebuilds the pins
            // in Vm_PropertyChanged.
            vm.LoadAllStationCommand.Execute("");

            // Package data loads only with a non-empty EFID and when no package is cached yet.
            if (Settings.Current.EFID != "")
            {
                if (vm.CurrentPackageData == null) vm.LoadPOSTCommand.Execute("");
            }


            // Link privileges load only while the list is empty, so normally once.
            if (vm.AllLP.Count() == 0)
            {
                vm.LoadAllLPCommand.Execute("");
            }
            if (vm.AdImageURL == null) vm.LoadAdCommand.Execute("");
            // Counts this timer's two-second ticks; it is local, so each timer starts from zero.
            int intMinLoop = 0;
            StartTimer = true;
            // A new timer starts on every appearance. An older timer stops at its next tick even
            // if the page came back before it saw StartTimer false, so only the newest one runs.
            int timer = ++TimerCount;
            // Device.StartTimer repeats the callback while it returns true and stops at the first
            // false.
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                try
                {
                    if (StartTimer && timer == TimerCount)
                    {
                        if (vm != null)
                        {
                            intMinLoop++;
                            // Thirty ticks of two seconds give a package refresh about once a
                            // minute, and only while a package is active.
                            if (intMinLoop >= 30)
                            { 
                                intMinLoop = 0;
                                if (vm.HasActivePackage)
                                {
                                    vm.LoadPOSTCommand.Execute(false);
                                }
                            }
                            // Ride status refreshes every tick, every two seconds, only while
                            // there is both an active package and an active ride.
                            if (vm.HasActivePackage && vm.HasActiveRide)
                            {
                                vm.LoadPOSTRideStatusCommand.Execute(false);
                            }
                        }

                        return true;
                    }
                    // Reached after OnDisappearing or once a newer timer has started, ending this
                    // one.
                    return false;
                }
                catch (Exception ex)
                {
                    // An exception in a tick keeps the timer running, so polling continues on the
                    // next tick.
                    return true;
                }

            });
            // Purchasing is switched back on at every appearance.
            vm.PurchasePackageEnabled = true;

                base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // The running timer sees this at its next tick and stops.
            StartTimer = false;
            vm.PropertyChanged -= Vm_PropertyChanged;
            base.OnDisappearing();
        }

        /// <summary>
        /// Reacts only to AllStations and AllLP changes; any exception, such as a coordinate that
        /// does not parse, is caught and leaves whatever pins were already added.
        /// </summary>
        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // A new station list rebuilds the pins; as in the toggle handlers, each layer is
                // drawn only while its flag (vm.ShowStation, vm.ShowLP) is set.
                if (e.PropertyName == "AllStations")
                {
                    customMap.Pins.Clear();
                    customMap.CustomPins.Clear();
                    // This unbraced if covers only the foreach, so the my-location and
                    // link-privilege pins below are added even when stations are hidden.
                    if (vm.ShowStation)
                    foreach (StationDetail station in vm.AllStations)
                    {
                        string strAdress = "Station|" + station.availbike + "|" + station.capacity + "|" + station.volt;
                        if (Device.RuntimePlatform == Device.iOS)
                            strAdress = "Dock: " + station.capacity + "  Bike: " + station.availbike;
                        if (double.Parse(station.volt, culture) > 0.5)
                        {
                            var pin = new CustomPin
                            {
                                Type = PinType.Place,
                                Position = new Position(double.Parse(station.lat, culture), double.Parse(station.lng, culture)),
                                Label = "Station #" + station.StId + ": " + station.name,
                                Address = strAdress,
                                Tag = "Station|" + station.availbike + "|" + station.capacity + "|" + station.volt,
                                MarkerId = "ElneTor " + station.StId,
                                Url = "",

                            };
                            var pin1 = new Pin
                            {
                                Position = new Position(double.Parse(station.lat, culture), double.Parse(station.lng, culture)),
                                Label = "(" + station.StId + ") " + station.name,
                                Type = PinType.Place
                            };
                            customMap.Pins.Add(pin);
                            customMap.CustomPins.Add(pin);
                        }
                    }
                    foreach (CustomPin cPin in customMap.MyLocationPin)
                    {
                        customMap.Pins.Add(cPin);
                    }
                    if (vm.ShowLP)
                    foreach (CustomPin cPin in customMap.LinkPrivilegePins)
                    {
                        customMap.Pins.Add(cPin);
                    }
                }
                // LinkPrivilegePins is replaced and each new pin is added to Pins and CustomPins
                // whatever vm.ShowLP is; Pins is not cleared here, so earlier pins stay until a
                // station rebuild or toggle clears them.
                if (e.PropertyName == "AllLP")
                {
                    customMap.LinkPrivilegePins.Clear();
                    foreach (LinkPrivilegesDetail lpdetail in vm.AllLP)
                    {
                        // For address "A" and promotion "B" this gives "LP|A|B" off iOS; on iOS
                        // only the promotion is shown.
                        string strAdress = "LP|" + lpdetail.address + "|" + lpdetail.promotion;
                        if (Device.RuntimePlatform == Device.iOS)
                            strAdress = lpdetail.promotion;
                        var pin = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(double.Parse(lpdetail.latitude, culture), double.Parse(lpdetail.longitude, culture)),
                            Label = "Link Privilege: " + lpdetail.name,
                            Address = strAdress,
                            MarkerId = "ElneTor " + lpdetail.id,
                            Tag = "LP|" + lpdetail.address + "|" + lpdetail.promotion,
                            Url = lpdetail.website
                        };
                        var pin1 = new Pin
                        {
                            Position = new Position(double.Parse(lpdetail.latitude, culture), double.Parse(lpdetail.longitude, culture)),
                            Label = "Link Privilege: " + lpdetail.name,
                            Type = PinType.Place
                        };
                        customMap.Pins.Add(pin);
                        customMap.CustomPins.Add(pin);
                        // Kept here so station rebuilds and toggles can add the link-privilege
                        // pins back while vm.ShowLP is set.
                        customMap.LinkPrivilegePins.Add(pin);
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }
    }
}
