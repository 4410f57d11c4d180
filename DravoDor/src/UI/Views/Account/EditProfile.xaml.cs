/*
 * Xamarin.Forms page for editing a member's profile. The constructor binds the page to a view
 * model built from its navigation, a first-signup flag and an optional member detail, then sets
 * the title, the navigation bar and an optional Cancel item. Each time the page appears, it runs
 * the view model's nationality-loading command.
 */
using DravoDor.UI.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfile : ContentPage
    {
        public EditProfileViewModel vm;

        public EditProfile(bool FirstTimeSignup = false, MemberDetail mDetail = null, string mTitle = "", bool showBar = true, bool showClose = false) 
        {            
            
            InitializeComponent();
            BindingContext = vm = new EditProfileViewModel(Navigation, FirstTimeSignup, mDetail);
            if (mTitle != "")
                Title = mTitle;
            if (showBar == false)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // Cancel is added only when the bar is shown, and it pops the modal stack, so the page
            // must have been pushed modally.
            if (showClose && showBar)
            {
                ToolbarItem ti = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () =>
                    {
                        await Navigation.PopModalAsync();
                    }),
                };
                this.ToolbarItems.Add(ti);
                // Only non-iOS platforms get the icon.
                if (Device.OS != TargetPlatform.iOS)
                    ti.Icon = "toolbar_close.png";                            
            }

        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, not just the first, with an empty-string parameter.
            vm.LoadNationalityPOSTCommand.Execute("");
            base.OnAppearing();
        }
    }
}
