/*
 * Builds a contact page with a view model, an optional title, an optionally hidden navigation bar
 * and an optional Cancel toolbar item that closes the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravoDor.UI.ViewModels;
using DravoDor.UI.Models;

namespace DravoDor.UI.Views.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUs : ContentPage
    {
        ContactUsViewModel vm;

        public ContactUs (string mTitle="", bool showBar = true, bool showClose = false)
		{
			InitializeComponent ();
            // One view model instance is both the binding source and kept in vm.
            BindingContext = vm = new ContactUsViewModel(Navigation);

            // An empty title leaves Title as InitializeComponent left it.
            if (mTitle != "")
                Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // Cancel is added only when the bar shows, and it pops the top modal page.
            if (showClose && showBar)
            {
                ToolbarItem cancel = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () =>
                    {
                        await Navigation.PopModalAsync();
                    })
                };

                this.ToolbarItems.Add(cancel);

                // On iOS the item shows only its text; other platforms also get a close icon.
                if (Device.OS != TargetPlatform.iOS)
                    cancel.Icon = "toolbar_close.png";
            }
        }
    }
}
