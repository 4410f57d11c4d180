/*
 * Picks the first screen from the stored settings, then wires app-wide messaging topics to
 * handlers that either replace MainPage or show modal pages and dialogs over it. Handlers are
 * subscribed in OnResume, which OnStart also calls. OnSleep removes them all again. The registered
 * flag, shared by both methods, keeps a second OnResume from adding duplicate handlers.
 */
using System;

using FormsToolkit;

using DravoDor.Controls;
using DravoDor.Models;
using DravoDor.UI.Views.Account;
using DravoDor.UI.Views.Web;
using DravoDor.Views.Main;
using DravoDor.Views.Packages;
using DravoDor.Views.Startup;
using DravoDor.Views.Unlock;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DravoDor.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// True while the OnResume handlers are subscribed. OnResume sets it and OnSleep clears it.
        /// </summary>
        bool registered = false;
        bool firstRun = true;

        public App()
        {
            InitializeComponent();
            // Only Android and iOS are given a MainPage here. Both platforms take the same branch
            // on EFID.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    // When the stored EFID is anything but the empty string, RootPage opens
                    // directly. Otherwise the Splashscreen is shown.
                    if (Helper.Settings.Current.EFID != "")
                    {
                        MainPage = new RootPage();
                    }
                    else
                    {
                        MainPage = new Splashscreen();
                    }
                    break;
                case Device.iOS:
                    if (Helper.Settings.Current.EFID != "")
                    {

                        MainPage = new RootPage();

                    }
                    else
                    {
                        MainPage = new Splashscreen();
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Sends the first launch through OnResume so it subscribes the same handlers as a resume
        /// does.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            OnResume();
        }

        protected override void OnSleep()
        {
            // Removes each of the ten topics that OnResume subscribes, using the same payload type
            // for each. The next OnResume then starts with no handlers in place.
            MessagingService.Current.Unsubscribe("SignedUp");
            MessagingService.Current.Unsubscribe("loggedin");
            MessagingService.Current.Unsubscribe("logout");
            MessagingService.Current.Unsubscribe<PackagePurchaseDetail>("PackagePurchaseComplete");
            MessagingService.Current.Unsubscribe<PackagePurchaseDetail>("TopupPurchaseComplete");
            MessagingService.Current.Unsubscribe<BikeDetail>("Scanned");
            MessagingService.Current.Unsubscribe<string>("ScannedWebsite");
            MessagingService.Current.Unsubscribe<MessagingServiceAlert>("message");
            MessagingService.Current.Unsubscribe<MessagingServiceQuestion>("question");
            MessagingService.Current.Unsubscribe<MessagingServiceChoice>("choice");
            // Lets the next OnResume subscribe again.
            registered = false;
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            if (registered)
                return;

            registered = true;

            MessagingService.Current.Subscribe("SignedUp", (m) =>
            {
                // A completed sign-up replaces the whole page stack with EditProfile instead of
                // pushing onto it.
                MainPage = new EditProfile(true, null, "", true, false);
            });

            MessagingService.Current.Subscribe("loggedin", (m) =>
            {
                // Login swaps the root to RootPage on Android and iOS. On other platforms the
                // message changes nothing.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        MainPage = new RootPage();
                        break;
                    case Device.iOS:
                        MainPage = new RootPage();
                        break;
                }
            });

            MessagingService.Current.Subscribe("logout", (m) =>
            {
                // Settings are cleared before the Splashscreen becomes the root.
                Helper.Settings.Clear();
                MainPage = new Splashscreen();
            });

            MessagingService.Current.Subscribe<BikeDetail>("Scanned", async (m, bikeDetail) =>
            {
                // The scanned bike's summary is pushed modally over whatever page is current. It
                // is wrapped so that it gets its own navigation bar.
                await (Application.Current?.MainPage?.Navigation.PushModalAsync(new ElneTorNavigationPage(new BikeSummary(bikeDetail, "Bike Summary", true, true))));
            });


            MessagingService.Current.Subscribe<string>("ScannedWebsite", async (m, website) =>
            {
                var Website = new ElneTorNavigationPage(new BrowserPage("Website", website));
                await (Application.Current?.MainPage?.Navigation.PushModalAsync(Website));
            });

            MessagingService.Current.Subscribe<PackagePurchaseDetail>("PackagePurchaseComplete", async (s, pDetail) =>
            {
                await (Application.Current?.MainPage?.Navigation.PushModalAsync(new ElneTorNavigationPage(new PurchaseComplete())));
                // "PackagePurchased" is re-sent only after the PurchaseComplete page has been
                // pushed, carrying the same purchase detail.
                MessagingService.Current.SendMessage("PackagePurchased", pDetail);
            });

            MessagingService.Current.Subscribe<MessagingServiceAlert>("message", async (m, info) =>
            {
                // With no MainPage the task is null, so the handler returns without calling
                // OnCompleted.
                var task = Application.Current?.MainPage?.DisplayAlert(info.Title, info.Message, info.Cancel);

                if (task == null)
                    return;

                await task;
                // The callback runs only after the user dismisses the alert.
                info?.OnCompleted?.Invoke();
            });

            MessagingService.Current.Subscribe<MessagingServiceQuestion>("question", async (m, q) =>
            {
                var task = Application.Current?.MainPage?.DisplayAlert(q.Title, q.Question, q.Positive, q.Negative);

                if (task == null)
                    return;

                // The result is true when the Positive button is pressed and false for Negative.
                var result = await task;
                q?.OnCompleted?.Invoke(result);
            });

            MessagingService.Current.Subscribe<MessagingServiceChoice>("choice", async (m, q) =>
            {
                var task = Application.Current?.MainPage?.DisplayActionSheet(q.Title, q.Cancel, q.Destruction, q.Items);

                if (task == null)
                    return;

                // The result is the text of the button the user chose from the action sheet.
                var result = await task;
                q?.OnCompleted?.Invoke(result);
            });

            MessagingService.Current.Subscribe<PackagePurchaseDetail>("TopupPurchaseComplete", async (s, pDetail) =>
            {
                // A finished top-up resets the root to RootPage on Android and iOS, discarding any
                // modal pages above the old root.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        MainPage = new RootPage();
                        break;
                    case Device.iOS:
                        MainPage = new RootPage();
                        break;
                }
            });
        }
    }
}
