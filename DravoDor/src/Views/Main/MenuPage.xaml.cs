/*
 * Builds the menu page from compiled XAML, keeps the root page it receives and binds the page to a
 * view model given its Navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {

        RootPage root;
        public MenuPage(RootPage root)
        {
            this.root = root;

            InitializeComponent();

            BindingContext = new MenuPageViewModel(Navigation);
        }


    }
}
