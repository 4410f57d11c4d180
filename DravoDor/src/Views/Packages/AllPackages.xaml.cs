/*
 * Shows packages from an AllPackagesViewModel, with an optional title, a hidden navigation bar, or
 * a Cancel toolbar item that closes a modal. The list-tap and view-model handlers are attached in
 * OnAppearing and detached in OnDisappearing, so the page reacts only while visible. Packages load
 * on first appearance, and a change to AvailablePackagesPair rebinds the list.
 */
using System;
using DravoDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Packages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllPackages : ContentPage
    {
        private AllPackagesViewModel vm;
        public AllPackages(string mTitle = "", bool showBar = true , bool showClose = false)
        {
            InitializeComponent();

            BindingContext = vm = new AllPackagesViewModel(Navigation);

            if (mTitle != "")
                Title = mTitle;

            if(showBar == false)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

			// Cancel is added only when the bar is shown too, and it calls PopModalAsync, so it
			// assumes the page was presented modally.
			if (showClose && showBar)
			{

				var closeButton = new ToolbarItem
				{
					Text = "Cancel",
					Command = new Command(async () =>
					{
						await Navigation.PopModalAsync();
					})
				};

				ToolbarItems.Add(closeButton);

				if (Device.OS != TargetPlatform.iOS)
					closeButton.Icon = "toolbar_close.png";
			}

        }

        protected override void OnAppearing()
        {
            ListViewPackages.ItemTapped += ListViewPackages_ItemTapped;
            vm.PropertyChanged += Vm_PropertyChanged;

            // Loads only while nothing is loaded, so later appearances reuse the existing data.
            if (vm.AvailablePackages == null)
            {
                vm.LoadAllPackagesCommand.Execute("");
            }

            base.OnAppearing();
        }

        void ListViewPackages_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps the tapped row from staying highlighted.
            ListViewPackages.SelectedItem = null;
        }

        protected override void OnDisappearing()
        {
            ListViewPackages.ItemTapped -= ListViewPackages_ItemTapped;
            vm.PropertyChanged -= Vm_PropertyChanged;
            base.OnDisappearing();
        }

        void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AvailablePackagesPair")
            {
                // Setting null first makes the ListView rebind even when the same collection
                // instance is assigned again.
                ListViewPackages.ItemsSource = null;
                ListViewPackages.ItemsSource = vm.AvailablePackagesPair;
            }
        }
    }
}
