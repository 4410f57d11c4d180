/*
 * Modal page that loads a given URL in a web view and checks each finished navigation. When the
 * address shows success or failure, the page closes itself and sends a Stripe purchase message
 * through the FormsToolkit messaging service.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FormsToolkit;

namespace DravoDor.UI.Views.Web
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserPage : ContentPage
    {
        /// <summary>
        /// Assigned to the browser in OnAppearing, so the page reloads it each time it appears.
        /// </summary>
        string URL = "";

        public BrowserPage(string strTitle, string strURL)
        {
            URL = strURL;

            InitializeComponent();
            Title = strTitle;
            var cancelBtn = new ToolbarItem
            {
                Text = "Cancel",
                Command = new Command(async () =>
                {
                    await this.Navigation.PopModalAsync();
                }),
            };
            ToolbarItems.Add(cancelBtn);
            // On platforms other than iOS, the Cancel item also gets an icon.
            if (Device.OS != TargetPlatform.iOS)
                cancelBtn.Icon = "toolbar_close.png";
        }

        protected override void OnAppearing()
        {
            // Attached on appear and detached on disappear, so the handler runs only while the
            // page is visible.
            Browser.Navigated += Browser_Navigated;
            Browser.Source = URL;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Browser.Navigated -= Browser_Navigated;
            base.OnDisappearing();
        }
        async private void Browser_Navigated(object sender, Xamarin.Forms.WebNavigatedEventArgs e)
        {
            // Checked in order on the lower-cased URL, so an address holding both this marker and
            // wa_success.php reports an error.
            if (e.Url.ToLower().IndexOf("redirect_status=failed") >= 0)
            {
                await this.Navigation.PopModalAsync();

                FormsToolkit.MessagingService.Current.SendMessage("StripePurchaseError");

            }
            else if (e.Url.ToLower().IndexOf("wa_success.php") >= 0)
            {
                await this.Navigation.PopModalAsync();

                FormsToolkit.MessagingService.Current.SendMessage("StripePurchaseComplete");

            }
            else if (e.Url.ToLower().IndexOf("wa_error.php") >= 0)
            {
                await this.Navigation.PopModalAsync();

                FormsToolkit.MessagingService.Current.SendMessage("StripePurchaseError");
            }
        }
    }
}
