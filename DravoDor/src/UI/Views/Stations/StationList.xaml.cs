/*
 * Shows a list of stations backed by a StationListViewModel built from the given stations and
 * location. Selecting a StationInfo row sends its coordinates as a "GoToLocation" message and
 * closes the modal. List handlers are attached only while the page is visible.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using DravoDor.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using FormsToolkit;
namespace DravoDor.UI.Views.Stations
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class StationList : ContentPage
  {
    /// <summary>
    /// Fixed "en" culture so coordinate strings parse with "." as the decimal separator whatever
    /// the device locale.
    /// </summary>
    CultureInfo culture = new CultureInfo("en");


    StationListViewModel vm;
    public StationList(ObservableCollection<StationDetail> stations, double Lat, double Long, string mTitle = "", bool showBar = true, bool showClose = false)
    {
      InitializeComponent();
      BindingContext = vm = new StationListViewModel(Navigation,stations, new Location(Lat,Long));
      // An empty mTitle keeps whatever title the page already has.
      if (mTitle != "")
        Title = mTitle;

      if (!showBar)
      {
        NavigationPage.SetHasNavigationBar(this, false);
      }

      // Cancel is added only when the bar is shown, since the item sits on the bar.
      if (showClose && showBar)
      {
        var cancel = new ToolbarItem { Text = "Cancel", Command = new Command(async () => { await Navigation.PopModalAsync (); }) };
        this.ToolbarItems.Add (cancel);
        if(Device.OS != TargetPlatform.iOS)
        cancel.Icon = "toolbar_close.png";
      }
    }

    protected override void OnAppearing()
    {
      // Paired with removal in OnDisappearing, so reappearing never subscribes twice.
      ListViewAllStations.ItemTapped += ListViewAllStations_ItemTapped;
      ListViewAllStations.ItemSelected += ListViewAllStations_ItemSelected;
      base.OnAppearing();
    }

    async void ListViewAllStations_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      // Clearing raises ItemSelected again with a null item, which the check below skips.
      ListViewAllStations.SelectedItem = null;
      var StationInfo = e.SelectedItem as StationInfo;
      if (StationInfo != null) {
        MessagingService.Current.SendMessage<Position>("GoToLocation",new Position(Double.Parse(StationInfo.lat, culture),Double.Parse(StationInfo.lng, culture)));
        await Navigation.PopModalAsync();
      }
    }

    protected override void OnDisappearing()
    {
      ListViewAllStations.ItemTapped -= ListViewAllStations_ItemTapped;
      ListViewAllStations.ItemSelected -= ListViewAllStations_ItemSelected;
      base.OnDisappearing();
    }

    void ListViewAllStations_ItemTapped(object sender, ItemTappedEventArgs e)
    {
      ListViewAllStations.SelectedItem = null;
    }
  }
}
