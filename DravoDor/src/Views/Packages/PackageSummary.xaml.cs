/*
 * Shows a package summary page bound to the AllPackagesViewModel it is given, with the title,
 * navigation bar and an optional Cancel toolbar item set by constructor arguments. Both the Cancel
 * item and the hardware back button set the view model's PaymentStage to "CancelPayment" before
 * leaving.
 */
using System;
using DravoDor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Packages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PackageSummary : ContentPage
    {
        AllPackagesViewModel vm;
        public PackageSummary(AllPackagesViewModel _vm, string mTitle = "", bool showBar = true, bool showClose = false)
		{
            InitializeComponent();
            vm = _vm;
            BindingContext = vm;
            
            // An empty title leaves the page's existing title unchanged.
            if (mTitle != "") Title = mTitle;

            if (!showBar)
			{
                NavigationPage.SetHasNavigationBar(this, false);
			}

            // The Cancel item is added only when the bar is shown, because toolbar items appear in
            // the navigation bar.
            if (showClose&&showBar)
			{
                var closeButton = new ToolbarItem { Text = "Cancel" };
                closeButton.Command = new Xamarin.Forms.Command(async () =>
                {
                    vm.PaymentStage = "CancelPayment";
                    await Navigation.PopModalAsync();
                });
                ToolbarItems.Add(closeButton);

				// Outside iOS the item also gets an icon.
				if (Device.OS != TargetPlatform.iOS)
				{
                    closeButton.Icon = "toolbar_close.png";
				}
            }
		}

        protected override void OnAppearing()
        {
            if (vm.PaymentStage == "LaunchPaymentPage")
            {
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
		{
            base.OnDisappearing();
		}

		protected override bool OnBackButtonPressed()
		{
            // The cancel stage is recorded before the default back handling runs.
            vm.PaymentStage = "CancelPayment";
            return base.OnBackButtonPressed();
		}
	}
}
