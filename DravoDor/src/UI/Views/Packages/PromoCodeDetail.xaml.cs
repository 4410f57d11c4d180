/*
 * Sets up a page that binds to the given packages view model and, depending on the constructor
 * flags, overrides its title, hides the navigation bar, or adds a toolbar button that closes the
 * page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI.Views.Packages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromoCodeDetail : ContentPage
    {
        DravoDor.Views.Packages.AllPackagesViewModel vm = null;
        public PromoCodeDetail(DravoDor.Views.Packages.AllPackagesViewModel _vm, string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            vm = _vm;
            BindingContext = vm;
            // An empty mTitle keeps whatever title the page already has.
            if (mTitle != "")
                Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // The Cancel item is added only when both flags are true, so showClose has no effect
            // once the bar is hidden.
            if (showClose && showBar)
            {
                var closeItem = new ToolbarItem()
                {
                    Text = "Cancel",
                    Command = new Command(async () => {
                        // This dismisses the top modal page, so it expects this page to have been
                        // shown with PushModalAsync.
                        await Navigation.PopModalAsync();
                    }),
                };
                this.ToolbarItems.Add(closeItem);

                if (Device.OS != TargetPlatform.iOS)
                    closeItem.Icon = "toolbar_close.png";
            }
        }
    }
}
