using System;
using FormsToolkit;
using DravoDor.Controls;
using DravoDor.Helper;
using DravoDor.Models;
using DravoDor.UI.Views.LinkPrivileges;
using DravoDor.UI.Views.Stations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;


namespace DravoDor.Views.Main
{
    public partial class MainPage : ContentPage
    {
        private async void btnStation_Clicked()
        {
            var StationList = new ElneTorNavigationPage(new StationList(vm.AllStations, Settings.Current.Latitude, Settings.Current.Longitude, "Stations List", true, true));
            await Navigation.PushModalAsync(StationList);
        }

        private async void btnLinkPrivileges_Clicked()
        {
            var StationList = new ElneTorNavigationPage(new LPList(vm.AllLP, Settings.Current.Latitude, Settings.Current.Longitude, "Link Privileges List", true, true));
            await Navigation.PushModalAsync(StationList);
        }

        /// <summary>
        /// These message handlers open the same modal lists as the buttons above, centred on the
        /// last stored latitude and longitude.
        /// </summary>
        private async void MessagingCenter_Subscribe_StationList(IMessagingService s)
        {
            var StationList = new ElneTorNavigationPage(new StationList(vm.AllStations, Settings.Current.Latitude, Settings.Current.Longitude, "Stations List", true, true));
            await Navigation.PushModalAsync(StationList);
        }

        private async void MessagingCenter_Subscribe_LinkPrivilegesList(IMessagingService s)
        {
            var StationList = new ElneTorNavigationPage(new LPList(vm.AllLP, Settings.Current.Latitude, Settings.Current.Longitude, "Link Privileges List", true, true));
            await Navigation.PushModalAsync(StationList);
        }

        private void MessagingCenter_Subscribe_MoveToRegion(IMessagingService m, Position args)
        {
            // The map is recentred with a 0.3 mile radius, the same zoom used after a location
            // change.
            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(args, Distance.FromMiles(0.3)));
        }
        private void MessagingCenter_Subscribe_UpdatePackage(IMessagingService m)
        {
            // vm is checked for null only here; the other handlers assume it has already been set.
            if (vm != null)
            {
                vm.LoadPOSTRideStatusCommand.Execute(false);
            }
        }
        private async void MessagingCenter_Subscribe_LocationChanged(IMessagingService s)
        {
            // A failed address lookup is swallowed so that the pin and the map move below still
            // run with the last stored coordinates and address.
            try
            {
                await vm.ExecuteLocationAddress();
                MessagingService.Current.SendMessage("AddressChanged");
            }
            catch (Exception ex)
            {
            }

            try
            {
                // The pipe-separated "MyLocation|address" form is kept for every platform except
                // iOS, where the plain address is shown; the Tag further down always keeps the
                // piped form.
                string strAddress = "MyLocation|" + Settings.Current.CurrentAddress;
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    strAddress = Settings.Current.CurrentAddress;
                }
                // Two pins are built for the same place: pin1 goes into the shared Pins collection
                // that is shown, and pin goes into MyLocationPin so that the station handlers can
                // add it back after they clear Pins.
                var pin1 = new Pin
                {
                    Position = new Position(Settings.Current.Latitude, Settings.Current.Longitude),
                    Label = "My Location",
                    Type = PinType.Place,
                    MarkerId = "MyLocation",
                    Address = strAddress

                };
                var pin = new CustomPin
                {
                    Position = new Position(Settings.Current.Latitude, Settings.Current.Longitude),
                    Label = "My Location",
                    Type = PinType.Place,
                    MarkerId = "MyLocation",

                    Address = strAddress,
                    Tag = "MyLocation|" + Settings.Current.CurrentAddress
                };
                // Pins and MyLocationPin are refilled separately, so the old "My Location" entry
                // in Pins must be found by its label and removed by position before a new one is
                // added; otherwise each location update would leave another copy on the map.
                var iIndex = 0;
                foreach (var p in customMap.Pins)
                {
                    if (p.Label == "My Location")
                    {
                        customMap.Pins.RemoveAt(iIndex);
                        // Stop after the first match, because changing Pins while the foreach is
                        // still running would break the enumeration; only one "My Location" pin is
                        // expected.
                        break;
                    }
                    iIndex++;
                }

                customMap.MyLocationPin.Clear();
                customMap.MyLocationPin.Add(pin);
                customMap.Pins.Add(pin1);

                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Settings.Current.Latitude, Settings.Current.Longitude), Distance.FromMiles(0.3)));
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// After a package purchase, both the main data and the profile are reloaded, and pDetail
        /// is not read.
        /// </summary>
        private void MessagingCenter_Subscribe_RefreshData(IMessagingService s, PackagePurchaseDetail pDetail)
        {
            vm.LoadPOSTCommand.Execute("");
            vm.LoadPOSTMyProfileCommand.Execute("");
        }
        private void MessagingCenter_Subscribe_LoadData(IMessagingService s)
        {
            vm.LoadPOSTCommand.Execute("");
        }
        private void MessagingCenter_Subscribe_AllStation(IMessagingService s, bool args)
        {
            // Pins and CustomPins are both cleared and then refilled together, so CustomPins only
            // ever holds the station pins that are currently shown, never the location or
            // privilege pins.
            customMap.Pins.Clear();
            customMap.CustomPins.Clear();

            if (vm.ShowStation)
            {
                foreach (var m in vm.AllStations)
                {
                    // The Tag keeps the "Station|bikes|capacity|volt" layout on every platform,
                    // while the Address is changed to readable dock and bike text on iOS.
                    var sAddres = "Station|" + m.availbike + "|" + m.capacity + "|" + m.volt;
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        sAddres = "Dock: " + m.capacity + "  Bike: " + m.availbike;
                    }
                    // Only stations whose volt value is above 0.5 get a pin. double.Parse uses the
                    // current culture and throws on an empty or non-numeric value, which ends the
                    // rebuild partway through the list.
                    if (double.Parse(m.volt) > 0.5)
                    {
                        var pin = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(double.Parse(m.lat), double.Parse(m.lng)),
                            Label = "Station #" + m.StId + ": " + m.name,
                            Address = sAddres,
                            MarkerId = "ElneTor " + m.StId,
                            Url = "",
                            Tag = "Station|" + m.availbike + "|" + m.capacity + "|" + m.volt
                        };
                        customMap.Pins.Add(pin);
                        customMap.CustomPins.Add(pin);
                    }
                }
            }
            // The rider's own pin is put back after each clear whatever the ShowStation setting
            // is; the privilege pins come back only while ShowLP is true.
            foreach (var p in customMap.MyLocationPin)
            {
                customMap.Pins.Add(p);
            }
            if (vm.ShowLP)
            {
                foreach (var p in customMap.LinkPrivilegePins)
                {
                    customMap.Pins.Add(p);
                }
            }
        }
        /// <summary>
        /// This body is the same as MessagingCenter_Subscribe_AllStation, so a change made to one
        /// has to be made to the other as well.
        /// </summary>
        private void MessagingCenter_Subscribe_AllStationLP(IMessagingService s, bool args)
        {
            customMap.Pins.Clear();
            customMap.CustomPins.Clear();

            if (vm.ShowStation)
            {
                foreach (var m in vm.AllStations)
                {
                    var sAddres = "Station|" + m.availbike + "|" + m.capacity + "|" + m.volt;
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        sAddres = "Dock: " + m.capacity + "  Bike: " + m.availbike;
                    }
                    if (double.Parse(m.volt) > 0.5)
                    {
                        var pin = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(double.Parse(m.lat), double.Parse(m.lng)),
                            Label = "Station #" + m.StId + ": " + m.name,
                            Address = sAddres,
                            MarkerId = "ElneTor " + m.StId,
                            Url = "",
                            Tag = "Station|" + m.availbike + "|" + m.capacity + "|" + m.volt
                        };
                        customMap.Pins.Add(pin);
                        customMap.CustomPins.Add(pin);
                    }
                }
            }
            foreach (var p in customMap.MyLocationPin)
            {
                customMap.Pins.Add(p);
            }
            if (vm.ShowLP)
            {
                foreach (var p in customMap.LinkPrivilegePins)
                {
                    customMap.Pins.Add(p);
                }
            }

        }

        /// <summary>
        /// Each carousel item is a four-row grid: the image takes the star row, the title sits in a
        /// 30-unit row, the instruction sizes to its text, and the last 30-unit row stays empty as
        /// a bottom gap.
        /// </summary>
        private static DataTemplate CreateInstructionTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(image, 0);
                image.SetBinding(Image.SourceProperty, "ImageURL");
                grid.Children.Add(image);

                var lblTitle = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                    TextColor = Color.FromHex("#222222"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Device.RuntimePlatform == Device.Android ? "Wavehaus-128Bold.otf#Wavehaus-128Bold" : null
                };
                Grid.SetRow(lblTitle, 1);
                lblTitle.SetBinding(Label.TextProperty, "InstructionTitle");
                grid.Children.Add(lblTitle);

                var lblInstruction = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16,
                    TextColor = Color.FromHex("#44B5BA"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontFamily = Device.RuntimePlatform == Device.Android ? "Wavehaus-66Book.otf#Wavehaus-66Book" : null
                };
                Grid.SetRow(lblInstruction, 2);
                lblInstruction.SetBinding(Label.TextProperty, "Instruction");
                grid.Children.Add(lblInstruction);

                return grid;
            });
        }
    }
}
