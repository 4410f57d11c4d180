/*
 * Code-behind for a Forms page whose constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI.Views.Signup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupConfirm : ContentPage
    {
        public SignupConfirm()
        {
            InitializeComponent();
        }
    }
}
