/*
 * Builds a login page bound to a LoginViewModel that shares the page's Navigation, then sets the
 * title and navigation bar from the constructor arguments; the optional Cancel toolbar item closes
 * the page by popping the modal stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        private LoginViewModel vm;

        public Login(string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();

            vm = new LoginViewModel(Navigation);
            BindingContext = vm;

            // An empty mTitle keeps whatever Title the page has after InitializeComponent.
            if (mTitle != "")
                Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // Cancel is added only while the navigation bar is shown, since that bar hosts toolbar
            // items.
            if (showClose && showBar)
            {
                var close = new ToolbarItem();
                close.Text = "Cancel";
                close.Command = new Command(async () =>
                {
                    // This pops the top modal page, so the page must have been pushed modally.
                    await Navigation.PopModalAsync();
                });
                ToolbarItems.Add(close);

                // On iOS no icon is set, so the item shows the text "Cancel".
                if (Device.RuntimePlatform != Device.iOS)
                    close.Icon = "toolbar_close.png";
            }
        }
    }
}
