/*
 * Shows a startup page whose bindings go to a SplashscreenViewModel built with the page's
 * Navigation. On each appearance it asks a separate StartupViewModel to load nationality data if
 * the stored country list is empty. A tapped item with id "Start" broadcasts a "loggedin" message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.Helper;
using DravoDor.UI.Models;
using DravoDor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.Views.Startup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Splashscreen : ContentPage
    {
        private SplashscreenViewModel vm;
        DravoDor.UI.Views.Startup.StartupViewModel vmS;


        public Splashscreen()
        {
            InitializeComponent();
            BindingContext = vm = new SplashscreenViewModel(Navigation);
            vmS = new UI.Views.Startup.StartupViewModel();
        }

        protected override void OnAppearing()
        {
            // Data is requested only when the list is empty, so later appearances after a load
            // skip the request.
            if(Settings.Current.countries.Count()== 0)
            {
                vmS.LoadNationalityPOSTCommand.Execute("");
            }

             

            base.OnAppearing();

        }
    }





    public class SplashscreenViewModel : BaseViewModel
    {
        ICommand itemTap;

        public SplashscreenViewModel(INavigation navigation) : base(navigation)
        {

        }

        /// <summary>
        /// The command is built on first read and then reused. A non-string parameter becomes null
        /// and matches no case.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async (p) => await ExecuteItemTap(p as string)));

        async Task<bool> ExecuteItemTap(string id)
        {

            // Only "Start" has an effect. Any other id, or null, falls through and still returns
            // true.
            switch (id)
            {
                case "Start":
                    FormsToolkit.MessagingService.Current.SendMessage("loggedin");
                    break;

            }
            return true;
        }
    }
}
