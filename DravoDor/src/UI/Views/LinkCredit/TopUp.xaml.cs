/*
 * Sets up a page whose bindings go to a TopUpViewModel, then adjusts its chrome from the
 * constructor flags: an optional title, a hidden navigation bar, and a Cancel item that pops the
 * modal stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI.Views.LinkCredit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopUp : ContentPage
    {
        TopUpViewModel vm;
        public TopUp(string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            BindingContext = vm = new TopUpViewModel(Navigation);
            // An empty title keeps whatever title the XAML sets.
            if (mTitle != "")
                Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // Cancel is added only when the bar is shown, because toolbar items appear in it.
            if (showClose && showBar)
            {
                var toolbarItem = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () => await Navigation.PopModalAsync())
                };
                ToolbarItems.Add(toolbarItem);

                // On iOS the item shows its text, and elsewhere it gets an icon.
                if (Device.OS != TargetPlatform.iOS)
                    toolbarItem.Icon = "toolbar_close.png";
            }
        }
    }
}
