/*
 * Builds a page bound to an AddNewFamilyViewModel and, depending on its constructor flags,
 * retitles itself, hides the navigation bar or adds a Cancel item that pops the modal page.
 */
using System;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

namespace DravoDor.UI.Views.LinkCredit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewFamily : ContentPage
    {
        AddNewFamilyViewModel vm;
        public AddNewFamily(string mTitle = "",
                     bool showBar = true,
                     bool showClose = false)
        {
            InitializeComponent();

            this.BindingContext = vm = new AddNewFamilyViewModel(Navigation);

            // An empty title keeps whatever Title the XAML set during InitializeComponent.
            if (mTitle != "")
                this.Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // Cancel is added only when the bar is shown, because toolbar items appear in the
            // navigation bar.
            if (showClose && showBar)
            {
                var cancel = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () =>
                    {
                        await Navigation.PopModalAsync();
                    })
                };
                this.ToolbarItems.Add(cancel);
                // iOS keeps the text-only item; other platforms also get the close icon.
                if (Device.OS != TargetPlatform.iOS)
                    cancel.Icon = "toolbar_close.png";
            }

        }


        /// <summary>
        /// Pops this page off the modal stack, as the Cancel item does.
        /// </summary>
        async void ClosePage()
        {

            await Navigation.PopModalAsync();

        }
    }
}
