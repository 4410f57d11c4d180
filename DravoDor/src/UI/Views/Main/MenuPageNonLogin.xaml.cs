/*
 * Menu page code-behind that keeps the passed root page and binds its XAML view to a menu view
 * model built over this page's navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DravoDor.Views.Main;

namespace DravoDor.UI.Views.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPageNonLogin : ContentPage
    {

        RootPage root;
        public MenuPageNonLogin(RootPage root)
        {
            this.root = root;

            InitializeComponent();

            BindingContext = new MenuPageViewModel(Navigation);
        }


    }
}
