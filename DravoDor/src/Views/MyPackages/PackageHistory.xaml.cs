/*
 * Shows a package list whose data comes from the view model's load command, rerun each time the
 * page appears. Tapping a row opens that package's detail modally inside a navigation page. The
 * back button sends a "ShowHome" message instead of leaving the page.
 */
using DravoDor.Controls;
using DravoDor.Models;
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.MyPackages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackageHistory : ContentPage
    {
        PackageHistoryViewModel vm;
        public PackageHistory()
        {
            InitializeComponent();
            BindingContext = vm = new PackageHistoryViewModel(Navigation);
		}

        protected override bool OnBackButtonPressed()
        {
            MessagingService.Current.SendMessage("ShowHome");
            // Returning true cancels the default back navigation.
            return true;
        }

        protected override void OnAppearing()
        {
            // Subscribed here and removed in OnDisappearing so repeated appearances never attach
            // the handler twice.
            ListViewAllPackages.ItemSelected += ListViewAllPackages_ItemSelected;
            vm.LoadPOSTCommand.Execute("");
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ListViewAllPackages.ItemSelected -= ListViewAllPackages_ItemSelected;
            base.OnDisappearing();
        }

        async void ListViewAllPackages_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again; it re-raises this event
            // with a null item, which the check below ignores.
            ListViewAllPackages.SelectedItem = null;
            DravoDor.Models.PackageDetail mPackage = e.SelectedItem as DravoDor.Models.PackageDetail;
            if (mPackage != null)
            {
                var packageDetail = new ElneTorNavigationPage(new PackageDetail(mPackage.id, mPackage.PackageStatus, "Package Detail", true, true));
                await Navigation.PushModalAsync(packageDetail);
            }
        }
	}
}
