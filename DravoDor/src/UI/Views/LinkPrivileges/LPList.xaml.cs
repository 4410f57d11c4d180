/*
 * A page that shows link privilege entries through a view model built from the page's navigation,
 * the given list and a location made from the coordinates. Choosing an entry turns its latitude
 * and longitude into a map position, sends it under the "GoToLocation" message and closes the
 * modal. The list handlers are attached on appearing and detached on disappearing, so each visit
 * subscribes them once.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using DravoDor.UI.Models;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Essentials;

namespace DravoDor.UI.Views.LinkPrivileges
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LPList : ContentPage
    {
        /// <summary>
        /// The English culture makes a period the decimal separator when coordinates are parsed,
        /// whatever the device locale.
        /// </summary>
        CultureInfo culture = new CultureInfo("en");
        LPListViewModel vm;

        public LPList(ObservableCollection<LinkPrivilegesDetail> LPs, double Lat, double Long, string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();

            BindingContext = vm = new LPListViewModel(Navigation, LPs, new Location(Lat, Long));
            if (mTitle != "") Title = mTitle;
            if (!showBar)
            {
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            }

            // The Cancel item is added only when the navigation bar is shown, because the item has
            // nowhere to appear without it.
            if (showClose && showBar)
            {
                var p = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () =>
                    {
                        await Navigation.PopModalAsync();
                    })
                };
                ToolbarItems.Add(p);
                // Only platforms other than iOS get the close icon; on iOS the item shows its
                // text.
                if (!(Device.OS == TargetPlatform.iOS))
                    p.Icon = "toolbar_close.png";
            }
        }

        protected override void OnAppearing()
        {
            ListViewAllLPs.ItemTapped += ListViewAllLPs_ItemTapped;
            ListViewAllLPs.ItemSelected += ListViewAllLPs_ItemSelected;
            base.OnAppearing();
        }

        async void ListViewAllLPs_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with a null item, which the check
            // below ignores.
            ListViewAllLPs.SelectedItem = null;
            LinkPrivilegesDetail lpDetail = e.SelectedItem as LinkPrivilegesDetail;
            if (lpDetail != null)
            {
                FormsToolkit.MessagingService.Current.SendMessage("GoToLocation", new Xamarin.Forms.Maps.Position(
                    Double.Parse(lpDetail.latitude, culture), Double.Parse(lpDetail.longitude, culture)));
                await Navigation.PopModalAsync();
            }
        }

        protected override void OnDisappearing()
        {
            ListViewAllLPs.ItemTapped -= ListViewAllLPs_ItemTapped;
            ListViewAllLPs.ItemSelected -= ListViewAllLPs_ItemSelected;
            base.OnDisappearing();
        }

        void ListViewAllLPs_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Tapping clears the selection so the same row can be chosen again.
            ListViewAllLPs.SelectedItem = null;
        }

        async void Cancel_Button()
        {
            await Navigation.PopModalAsync();
        }
    }
}
