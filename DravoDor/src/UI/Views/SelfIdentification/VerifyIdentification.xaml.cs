/*
 * Xamarin.Forms page whose layout comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI.Views.SelfIdentification
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyIdentification : ContentPage
    {
        public VerifyIdentification()
        {
            // Builds the page's XAML content, which must exist before the page is shown.
            InitializeComponent();
        }
    }
}
