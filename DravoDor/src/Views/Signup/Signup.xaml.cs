/*
 * Builds a sign-up page bound to a new SignupViewModel that receives this page's Navigation.
 * Constructor flags set its title, hide the navigation bar, or add a Cancel item that closes a
 * modal page.
 */
using DravoDor.ViewModels.Signup;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Signup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Signup : ContentPage
    {
        public SignupViewModel vm = null;
        

        public Signup(string mTitle = "", bool showBar=true, bool showClose=false)
        {
            InitializeComponent();
            BindingContext = vm = new SignupViewModel(Navigation);

            // An empty mTitle leaves Title unchanged.
            if (mTitle != "")
                Title = mTitle ;

            if (!showBar)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            // Toolbar items show on the navigation bar, so Cancel is added only when the bar is
            // visible.
            if (showClose && showBar)
            {
                ToolbarItem item =  new ToolbarItem()
                {
                    Text = "Cancel",
                    Command = new Command(async () => {
                        // Pops the top modal page.
                        await Navigation.PopModalAsync();

                    }),
                };

                ToolbarItems.Add(item);
                // iOS shows only the Cancel text; other platforms also get an icon.
                if(Device.OS != TargetPlatform.iOS)
                    item.Icon = "toolbar_close.png";
            }
        }
    }
}
