/*
 * Shows a package's details by binding the page to a PackageDetailViewModel built from the
 * navigation, package id and active flag, then adjusting title and toolbar; each appearance runs
 * the view model's load command.
 */
using System;
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.MyPackages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackageDetail : ContentPage {
        PackageDetailViewModel vm = null;
        public PackageDetail(string pid, string isactive, string mTitle = "", bool showBar = true, bool showClose = false) {
            InitializeComponent();

            BindingContext = vm = new PackageDetailViewModel(this.Navigation, pid, isactive);

            if (mTitle != "")
                Title = mTitle;
            
            if (!showBar) {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            
            // The Cancel item needs the navigation bar to be visible, and it pops a modal, so the
            // page must have been pushed modally.
            if (showClose && showBar) {

                var closeToolbar = new ToolbarItem() {
                    Text = "Cancel",
                    Command = new Command(async () => { await Navigation.PopModalAsync(); })

                };
                ToolbarItems.Add(closeToolbar);

                if (Device.OS != TargetPlatform.iOS) closeToolbar.Icon = "toolbar_close.png";
            }
            
        }

        protected override void OnAppearing() {
            // Runs on every appearance, so returning to the page reloads its data.
            vm.LoadPOSTCommand.Execute("");
            base.OnAppearing();
        }



        async void ClosePage() {

            await Navigation.PopModalAsync();

        }
    }
}
