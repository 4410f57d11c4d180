/*
 * Builds a tab root holding one navigation page around the main page, and wires messaging handlers
 * for location and tab selection. On "LocationServiceChanged" it asks for a fresh position with a
 * five-second timeout, falls back to the last known position on failure, stores the coordinates in
 * settings and broadcasts "PositionChanged". The constructor sends that message itself, so a
 * position is fetched at startup. Each subscribe is preceded by an unsubscribe, so building the
 * page again does not stack handlers.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using DravoDor.Controls;
using FormsToolkit;
using DravoDor.Helper;
using DravoDor.Views.Main;

namespace DravoDor.UI.Views.Main
{
    public class RootPageIOS : TabbedPage
    {
        /// <summary>
        /// Keyed by tab index; only index 0 is filled, and "ShowHome" selects it.
        /// </summary>
        Dictionary<int, ElneTorNavigationPage> pages;
        public RootPageIOS()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            pages = new Dictionary<int, ElneTorNavigationPage> { { 0, new ElneTorNavigationPage(new MainPage()) } };
            Children.Add(pages[0]);

            MessagingService.Current.Unsubscribe("LocationServiceChanged");
            MessagingService.Current.Subscribe("LocationServiceChanged", async (s) =>
            {
                try
                {
                    var request = new GeolocationRequest();
                    request.DesiredAccuracy = GeolocationAccuracy.Default;
                    request.Timeout = TimeSpan.FromSeconds(5);

                    var position = await Geolocation.GetLocationAsync(request);
                    DravoDor.Helper.Settings.Current.Latitude = position.Latitude;
                    DravoDor.Helper.Settings.Current.Longitude = position.Longitude;
                    MessagingService.Current.SendMessage("PositionChanged");
                    // Only a fresh fix updates the sync time; the fallback path leaves it
                    // unchanged.
                    Settings.Current.LastSyncLocation = DateTime.Now;
                }
                catch (Exception)
                {
                    try
                    {
                        var position = await Geolocation.GetLastKnownLocationAsync();

                        // With no cached location the settings keep their old coordinates and no
                        // message is sent.
                        if (position != null)
                        {
                            DravoDor.Helper.Settings.Current.Latitude = position.Latitude;
                            DravoDor.Helper.Settings.Current.Longitude = position.Longitude;
                            MessagingService.Current.SendMessage("PositionChanged");
                        }
                    }
                    catch (Exception)
                    {
                        // Without location rights or service the stored coordinates stay as they were.
                    }
                }

            });

            MessagingService.Current.SendMessage("LocationServiceChanged");

            MessagingService.Current.Unsubscribe("ShowHome");
            MessagingService.Current.Subscribe("ShowHome", async (s) =>
            {
                CurrentPage = pages[0];
            });

            MessagingService.Current.Unsubscribe("ShowMenu");
            MessagingService.Current.Subscribe("ShowMenu", (s) =>
            {

            });
        }

    }
}
