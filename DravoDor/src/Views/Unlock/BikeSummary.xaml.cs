/*
 * Shows a bike's details by binding the page to a view model built from them, then sets the title,
 * navigation bar and an optional Cancel toolbar button from the constructor arguments.
 */
using System;
using System.Net.Http;
using DravoDor.Models;
using DravoDor.Views.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BikeSummary : ContentPage
    {
        BikeSummaryViewModel vm;
        public BikeSummary(BikeDetail bDetail, string mTitle="", bool showBar=true,bool showClose=false)
        {
            InitializeComponent();

            // The view model receives this page's Navigation so it can push or pop pages itself.
            BindingContext = vm = new BikeSummaryViewModel(this.Navigation,bDetail);

            if (mTitle != "")
                Title = mTitle;
            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // The close button is added only when the navigation bar is shown, since toolbar items
            // appear in that bar.
            if (showClose && showBar)
            {
                // close button
                var closeItem = new ToolbarItem { Text = "Cancel" };
                // PopModalAsync expects this page to have been pushed modally.
                closeItem.Command = new Command(async () => { await Navigation.PopModalAsync(); });
                this.ToolbarItems.Add(closeItem);

                // Only non-iOS platforms get an icon; iOS shows the "Cancel" text.
                if (Device.OS != TargetPlatform.iOS)
                    closeItem.Icon = "toolbar_close.png";

            }
        }

    }
}
