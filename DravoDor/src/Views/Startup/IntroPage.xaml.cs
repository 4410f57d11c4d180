/*
 * Shows the tutorial steps from its view model in AllResults, with an optional title, hidden
 * navigation bar or close button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravoDor.Views.Main;

namespace DravoDor.Views.Startup
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class IntroPage : ContentPage
	{
		IntroPageViewModel vm ;

		public IntroPage(string mTitle="", bool showBar = true, bool showClose = false)
		{
			InitializeComponent();

			vm = new IntroPageViewModel();
			BindingContext =  vm;

			// This takes the collection instance held right now, so a later replacement of
			// AllResult would not reach this control.
			AllResults.ItemsSource = vm.AllResult;

			if (mTitle != "")
				Title = mTitle;
			if (!showBar) {
				NavigationPage.SetHasNavigationBar(this, false);
			}

			// The close item is added only when the bar is visible, and its command pops a modal
			// page, so open this page modally.
			if(showClose && showBar){
				var cancel = new ToolbarItem (){ };
				cancel.Text = "Cancel";
					cancel.Command =  new Command(async () =>
						await Navigation.PopModalAsync ());
					ToolbarItems.Add (cancel);
					if (Device.OS != TargetPlatform.iOS)
						cancel.Icon = "toolbar_close.png";

			}
		}

		async void ClosePage()
		{
			await Navigation.PopModalAsync();
		}
	}
}
