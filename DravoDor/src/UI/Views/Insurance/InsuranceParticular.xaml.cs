/*
 * Builds a Xamarin.Forms page bound to a shared packages view model, optionally overriding its
 * title, hiding the navigation bar, or adding a Cancel toolbar item that pops the modal stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravoDor.Views.Packages;

namespace DravoDor.UI.Views.Insurance
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InsuranceParticular : ContentPage
    {
        AllPackagesViewModel vm;
        public InsuranceParticular(AllPackagesViewModel _vm, string mTitle = "",bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            // One instance serves as both the binding source and the field.
            BindingContext = vm = _vm;
            // An empty string leaves the existing title unchanged.
            if (mTitle != "")
                Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // Cancel is added only when the bar stays visible, because toolbar items show on that
            // bar.
            if (showClose == true && showBar == true)
            {
                var toolBarItem = new ToolbarItem()
                {
                    Text = "Cancel",
                    Command = new Command(async () =>
                    {
                        // Pops the top modal page, so this page should have been pushed modally.
                        await Navigation.PopModalAsync();
                    }),
                    Priority = 1
                };

                ToolbarItems.Add(toolBarItem);

                // Platforms other than iOS also get an icon for the item.
                if (Device.OS != TargetPlatform.iOS)
                    toolBarItem.Icon = "toolbar_close.png";

            }
        }
    }
}
