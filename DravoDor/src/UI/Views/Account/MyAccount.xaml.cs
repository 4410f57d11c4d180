/*
 * A Xamarin.Forms page that binds to a MyAccountViewModel built from its Navigation. The
 * constructor can set the title, hide the navigation bar, or add a Cancel item that pops the
 * modal. A selected row is cleared and its id passed to the view model. Each appearance attaches
 * the tap handler and runs the profile load, and disappearing detaches it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravoDor.UI.Controls;

namespace DravoDor.UI.Views.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAccount : ContentPage
    {

        MyAccountViewModel vm = null;

        public MyAccount(String mTitle = "", Boolean showBar = true, Boolean showClose = false)
        {
            InitializeComponent();
            BindingContext = vm = new MyAccountViewModel(Navigation);

            // An empty title keeps whatever title the XAML sets.
            if (mTitle != "")
                Title = mTitle;

            if(!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

			// Cancel is added only when the bar is shown.
			if (showClose && showBar)
			{

				ToolbarItem cancelItem = new ToolbarItem
				{
					Text = "Cancel",
					Command = new Command( async () => await Navigation.PopModalAsync())
				};
				ToolbarItems.Add(cancelItem);

				if (Device.OS != TargetPlatform.iOS)
					cancelItem.Icon = "toolbar_close.png";
			}

			ListViewMore.ItemSelected += async (sender, e) =>
			{
				var tapitem = ListViewMore.SelectedItem as MyAccountItem;
				if (tapitem == null)
					return;
				
				// Clearing the selection lets the same row fire again. It also re-raises
				// ItemSelected with a null item, which the check above ignores.
				ListViewMore.SelectedItem = null;
				await vm.ExecuteItemTap(tapitem.id);
			};

        }

		void ListViewTapped(object sender, ItemTappedEventArgs e)
		{
			ListView item = sender as ListView;
			if (item == null) return;
			item.SelectedItem = null;

		}

        protected override void OnAppearing()
        {
            // This handler is paired with the removal in OnDisappearing, so repeated appearances
            // never attach it twice.
            ListViewMore.ItemTapped += ListViewTapped;
            vm.LoadPOSTMyProfileCommand.Execute("");
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            ListViewMore.ItemTapped -= ListViewTapped;
            base.OnDisappearing();
        }

    }
}
