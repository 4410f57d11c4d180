/*
 * Builds a password-editing page bound to a view model that gets this page's navigation;
 * constructor options can replace the title, hide the navigation bar, or add a Cancel toolbar item
 * that closes a modally shown page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditPassword : ContentPage
    {
        EditPasswordViewModel vm = null;
        public EditPassword(string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            BindingContext = vm = new EditPasswordViewModel(this.Navigation);
            // An empty title keeps whatever title the XAML sets.
            if (mTitle != "")
                Title = mTitle;

            if(!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // Cancel is added only while the bar stays visible, so hiding the bar also drops it.
            if(showClose && showBar)
            {
                // The command pops the modal stack, so it is meant for pages pushed with a modal
                // push.
                var tbar = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () => await Navigation.PopModalAsync()),
                };

                this.ToolbarItems.Add(tbar);

                // platform specific
                if (Device.OS != TargetPlatform.iOS)
                    tbar.Icon = "toolbar_close.png";
            }
        }
    }
}
