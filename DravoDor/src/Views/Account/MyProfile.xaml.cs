using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravoDor.ViewModels;

namespace DravoDor.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfile : ContentPage
    {
        MyProfileViewModel vm = null;

        public MyProfile (string mTitle = "" , bool showBar = true, bool showClose = false)
        {

            InitializeComponent();
            // Set here so OnAppearing can use vm without a null check.
            BindingContext = vm = new MyProfileViewModel(Navigation);
            if (mTitle != "") Title = mTitle;

            if (showBar == false)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // The close item needs the navigation bar shown, and it pops a modal, so pass
            // showClose only when this page was pushed modally.
            if (showClose == true && showBar == true)
            {

                ToolbarItem cancel = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () =>
                    {
                        await Navigation.PopModalAsync();
                    }),

                };

                this.ToolbarItems.Add(cancel);

                // Check on device or simulator ou Android, to determined whether want to show or not the ICON on Tool Bar
                if (Device.OS != TargetPlatform.Android) cancel.Icon = "toolbar_close.png";

            }
        }

        protected override void OnAppearing()
        {
            // Loads only while MyProfileInfo is null, so coming back to this page keeps the data
            // already fetched instead of calling the service again.
            if (vm.MyProfileInfo == null) //it will load once, unless if I want to refresh
            {

                vm.LoadPOSTMyProfileCommand.Execute("");
            }

            base.OnAppearing();
        }

        async void ClosePage()
        {
            //Pop the current modal page
            await Navigation.PopModalAsync();         
        }
    }
}
