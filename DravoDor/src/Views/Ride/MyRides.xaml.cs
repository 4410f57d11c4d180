/*
 * Shows a list of the user's rides, either all rides or those of one package, and opens a ride's
 * detail modally when a row is tapped. The constructor sets up one view model that the page keeps,
 * then reads its options for mode, title, bar and Cancel button. OnAppearing loads rides only on
 * the first showing, and the selection handler is attached only while the page is visible.
 */
using System;
using DravoDor.Controls;
using DravoDor.Helper;
using DravoDor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Ride
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyRides : ContentPage
    {
        MyRidesViewModel vm;
        public MyRides(string pid = "", string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            BindingContext = vm = new MyRidesViewModel(Navigation);

            // A non-empty package id switches the page to package mode, so OnAppearing runs the
            // package-ride load instead of the general one.
            if (pid != "")
            {
                vm.PackageId = pid;
                vm.ShowSelectedDate = false;
            }

             if (mTitle != "")
                Title = mTitle;

            if( !showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // Cancel is added only when the navigation bar is shown, since the toolbar lives
            // there.
            if(showClose && showBar)
            {
                var close = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () => { await Navigation.PopModalAsync(); })
                };

                ToolbarItems.Add(close);

                if (Device.OS != TargetPlatform.iOS)
                    close.Icon = "toolbar_close.png";
            }
        }

        protected override void OnAppearing()
        {
            // Paired with the unsubscribe in OnDisappearing, so a page shown again never holds the
            // handler twice.
            ListViewAllRides.ItemSelected += ListViewAllRides_ItemSelected;

            // A null list means nothing has loaded yet; once set, later appearances skip
            // reloading.
            if (vm.AllRides == null)
            {
	            if (vm.PackageId == "")
	            {
		            vm.LoadPOSTCommand.Execute("");
	            }
	            else
	            {
		            vm.LoadPOSTPackageRideCommand.Execute("");
	            }
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ListViewAllRides.ItemSelected -= ListViewAllRides_ItemSelected;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            FormsToolkit.MessagingService.Current.SendMessage("ShowHome");
            // Returning true cancels the default back navigation, so the ShowHome message is the
            // only effect.
            return true;
        }

        async void ListViewAllRides_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var mRide = (e.SelectedItem as MyRideDetail);
            // Clearing the selection lets the same row be tapped again; it also raises this event
            // with null, which the null check ignores.
            ListViewAllRides.SelectedItem = null;
            if (mRide != null)
            {
                // Detail opens only when the stored email contains one of these two strings;
                // otherwise a tap does nothing.
                if (Settings.Current.Email.IndexOf("ixranix.com") >= 0 || Settings.Current.Email.IndexOf("elnetor.com") >= 0)
                {
	                ElneTorNavigationPage rideDetail = new ElneTorNavigationPage(new RideDetail(vm, mRide, "Ride Detail"));
	                await Navigation.PushModalAsync(rideDetail);
                }
            }
        }
    }
}
