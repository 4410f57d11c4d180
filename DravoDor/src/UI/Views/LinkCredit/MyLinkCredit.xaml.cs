/*
 * A Xamarin.Forms page that binds to a view model built with the page's own Navigation, and
 * optionally sets the title, hides the navigation bar or adds a Cancel item that closes the modal.
 * Each time it appears, it attaches the list's selection handler and reruns the profile load
 * command; it detaches the handler when it disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace DravoDor.UI.Views.LinkCredit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyLinkCredit : ContentPage
    {
        MyLinkCreditViewModel vm;

        public MyLinkCredit(string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
            BindingContext = vm = new MyLinkCreditViewModel(Navigation);

            // The empty default keeps whatever title the XAML sets.
            if (mTitle != "")
                this.Title = mTitle;
            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // Cancel lives in the navigation bar, so it is added only when that bar is shown.
            if (showClose && showBar)
            {
                var c = new ToolbarItem
                {
                    Text = "Cancel",
                    Command = new Command(async () => await Navigation.PopModalAsync())
                };
                ToolbarItems.Add(c);
                if (Device.OS != TargetPlatform.iOS)
                    c.Icon = "toolbar_close.png";
            }
        }

        void ListViewAllFamilyMember_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection lets rows act as taps without staying highlighted.
            ListViewAllFamilyMember.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            // This pairs with the removal in OnDisappearing, so repeated appearances never stack
            // duplicate handlers.
            ListViewAllFamilyMember.ItemSelected += ListViewAllFamilyMember_ItemSelected;
            // Data reloads on every appearance, not only on the first.
            vm.LoadPOSTMyProfileCommand.Execute("");
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ListViewAllFamilyMember.ItemSelected -= ListViewAllFamilyMember_ItemSelected;
            base.OnDisappearing();
        }
    }
}
