/*
 * Shows a new-report page bound to a NewReportViewModel that receives this page's Navigation.
 * Constructor flags can set the title, hide the navigation bar, or add a Cancel toolbar item that
 * pops the modal stack. The view model's PropertyChanged is subscribed in OnAppearing and removed
 * in OnDisappearing, so each appearance pairs one subscription with one removal.
 */
using System;
using System.ComponentModel;
using DravoDor.UI.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI.Views.Issues
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewReport : ContentPage
	{
        NewReportViewModel vm;

        public NewReport (string mTitle = "", bool showBar = true, bool showClose = false)
		{
			InitializeComponent ();
			            BindingContext = vm = new NewReportViewModel(Navigation);
            // An empty mTitle, the default, keeps whatever title the XAML sets.
            if (mTitle != "") Title = mTitle;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // Both flags must be true; for example, showClose true with showBar false adds no
            // button.
            if (showClose && showBar)
            {
                var CancelButton = new ToolbarItem();
                CancelButton.Text = "Cancel";
                // Popping the modal stack assumes this page was pushed modally.
                CancelButton.Command = new Command(async () =>
                {
                    await Navigation.PopModalAsync();
                });
                this.ToolbarItems.Add(CancelButton);
                // Non-iOS platforms get the close icon, while iOS keeps only the text.
                if (Device.RuntimePlatform != Device.iOS)
                    CancelButton.Icon = "toolbar_close.png";

            }
		}
		
        protected override void OnAppearing()
        {
            vm.PropertyChanged += Vm_PropertyChanged;

            base.OnAppearing();
        }

        private void ReportBikeNo2_Focused(object sender, FocusEventArgs e)
        {
        }

        private void ReportBikeNo1_Focused(object sender, FocusEventArgs e)
        {
        }

        protected override void OnDisappearing()
        {
            // This removes the handler added in OnAppearing, so the view model stops referencing
            // this page once it leaves the screen.
            vm.PropertyChanged -= Vm_PropertyChanged;
           
            base.OnDisappearing();
        }

        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
        }

        private async void ClosePage()
        {
           // Like the Cancel button, this pops the modal stack.
           await Navigation.PopModalAsync();
        }

    }	
}
