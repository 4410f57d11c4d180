/*
 * View model for the scan screen: LoadQRCommand forwards a scanned code string as a "Scanned"
 * message through the messaging service, and ItemTap receives tapped item ids. Each command is
 * created on first access and then reused.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using FormsToolkit;
using DravoDor.ViewModels;
using DravoDor.Views.Main;
using DravoDor.Helper;

namespace DravoDor.Views.Unlock
{
    public class ScanViewModel : BaseViewModel

    {
        private ICommand loadQRCommand;
        private ICommand itemTap;
   
        public ScanViewModel(INavigation navigation)
            : base(navigation)
        {


        }

        #region Commands 
        public ICommand LoadQRCommand => loadQRCommand ??
            (loadQRCommand = new Command(async f => await ExecuteQRAsync(f as string)));
        async Task<bool> ExecuteQRAsync(string QR)
        {
            // While busy, the scan is dropped and no message goes out; IsBusy is never set here.
            if (IsBusy) return false;
            // The code is sent as both title and message; a parameter that is not a string arrives
            // as null.
            MessagingService.Current.SendMessage("Scanned", new MessagingServiceAlert()
            {
                Title = QR,
                Message = QR
            });


            return true;
        }
        #endregion

        public ICommand ItemTap => itemTap ??
            (itemTap = new Command(async p => await ExecuteItemTap(p as string)));
        async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {

                case "Cancel":
                    break;
            }
            return true;
        }


    }
}
