/*
 * Turns taps on contact rows into actions. ItemTap passes the row's string parameter to
 * ExecuteItemTap, which either hands a dial, email or URL to the platform IAction service or opens
 * the website in an in-app browser page as a modal.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.Controls;
using DravoDor.UI.Interface;
using DravoDor.UI.Views.Web;
using DravoDor.ViewModels;
using Xamarin.Forms;

namespace DravoDor.UI.ViewModels
{
    public class ContactUsViewModel : BaseViewModel
    {
        // The page shows no hotline number and no social page addresses; these stay placeholders
        // until they are known.
        const string Hotline = "YOUR_HOTLINE_NUMBER";
        const string WhatsappURL = "YOUR_WHATSAPP_URL";
        const string FbMessageURL = "YOUR_FB_MESSENGER_URL";
        const string FacebookURL = "YOUR_FACEBOOK_URL";
        const string InstagramURL = "YOUR_INSTAGRAM_URL";

        public ContactUsViewModel(INavigation navigation) : base(navigation)
        {
        }

        ICommand itemTap;
        /// <summary>
        /// The command is built once on first read and cached, so every binding shares it; a
        /// non-string parameter becomes null and matches no case.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async (p) => await ExecuteItemTap(p as string)));

        async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "Call":
                    DependencyService.Get<IAction>().Call(Hotline);
                    break;

                case "Whatsapp":
                    DependencyService.Get<IAction>().OpenSocial("Whatsapp", WhatsappURL);
                    break;

                case "FbMessage":
                    DependencyService.Get<IAction>().OpenSocial("FbMessage", FbMessageURL);
                    break;

                case "Email":
                    // Opens a mail app addressed to the enquiry box, with an empty subject and
                    // body.
                    DependencyService.Get<IAction>().Email("enquiry@rental.example", "", "");
                    break;

                case "Website":
                    // Unlike the other rows, this one stays inside the app, and it needs a
                    // non-null Navigation from the constructor.
                    var Website = new ElneTorNavigationPage(new BrowserPage("Website", "http://www.rental.example"));
                    await Navigation.PushModalAsync(Website);
                    break;

                case "Facebook":
                    DependencyService.Get<IAction>().OpenSocial("Facebook", FacebookURL);
                    break;

                case "Instagram":
                    DependencyService.Get<IAction>().OpenSocial("Instagram", InstagramURL);
                    break;
            }

            return true;
        }
    }
}
