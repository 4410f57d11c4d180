/*
 * Builds an emergency-contact page bound to a view model that receives this page's navigation,
 * then sets the title, the navigation bar and an optional Cancel toolbar button from the
 * constructor arguments.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI.Views.Account
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyEmergencyContact : ContentPage
	{
        MyEmergencyContactViewModel vm;

		public MyEmergencyContact (string mTitle = "", bool showBar = true, bool showClose = false)
		{
			InitializeComponent ();

			BindingContext = vm = new MyEmergencyContactViewModel(this.Navigation);
            // An empty title leaves the title set in XAML in place.
            if (mTitle != "")
                Title = mTitle;
            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this,false);
            }
            // The Cancel item is added only when showBar is true. It pops the modal stack, so the
            // page is expected to be shown modally.
            if (showClose && showBar)
            {
                var toolbar = new ToolbarItem();
                toolbar.Text = "Cancel";
                toolbar.Command = new Command(async () => 
                {
                    await Navigation.PopModalAsync();
                }); 
                ToolbarItems.Add(toolbar);

                // Android keeps the text label, and other platforms also get the close icon.
                if (Device.OS != TargetPlatform.Android)
                    toolbar.Icon = "toolbar_close.png";
            }
        }

        async void ClosePage()
        {
            await Navigation.PopModalAsync();
        }
    }
}
