/*
 * Builds a password-reset page bound to a view model that receives the page's navigation;
 * constructor arguments can set the title, hide the navigation bar, or add a Cancel toolbar item
 * that pops the modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPassword : ContentPage
    {
        ForgotPasswordViewModel vm = null;
        public ForgotPassword(string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            BindingContext = vm = new ForgotPasswordViewModel(Navigation);

            // An empty title keeps whatever title the markup sets.
            if (mTitle != "") Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // The Cancel item is added only when the bar is shown.
            if (showClose && showBar)
            {
                // Create close link
                ToolbarItem tbItem = new ToolbarItem()
                {
                    Text = "Cancel",
                    Command = new Command(async () => await Navigation.PopModalAsync())
                };
                ToolbarItems.Add(tbItem);
                // On iOS no icon is set, so the item shows only its text.
                if (Device.OS != TargetPlatform.iOS)
                    tbItem.Icon = "toolbar_close.png";
            }
        }
    }
}
