/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyNotifications : ContentPage
    {
        public MyNotifications()
        {
            InitializeComponent();   
        }
    }
}
