/*
 * Builds the app's root master-detail shell: a side menu in the master pane and a detail pane that
 * is either swapped in place or covered by modal pages. The constructor chooses the menu by
 * whether the stored EFID is empty and fills a dictionary of navigation pages keyed by slot. It
 * shows slot 0 and subscribes to messages for location refresh, returning home and opening the
 * menu. It then fires the location message once. OnItemSelected checks the EFID again when an item
 * is picked, while slots 2 to 4 are added only if the EFID was non-empty when the constructor ran.
 */
using System;
using System.Collections.Generic;

using DravoDor.Controls;
using DravoDor.Helper;
using DravoDor.Views;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using FormsToolkit;
using DravoDor.UI.Views.Startup;
using DravoDor.UI.Views.Main;

namespace DravoDor.Views.Main
{
	public class RootPage : MasterDetailPage
	{
		/// <summary>
		/// Cache of detail pages built once and reused. Key 0 is home, 2 is package history, 3 is
		/// rides and 4 is notifications. Key 1 is never added.
		/// </summary>
		Dictionary<int, ElneTorNavigationPage> pages;
		MenuPage menuPage { get; set; }

		DravoDor.UI.Views.Main.MenuPageNonLogin menuPageNonLogin { get; set; }
		public RootPage()
		{
			pages = new Dictionary<int, ElneTorNavigationPage>();

			// Only one of menuPageNonLogin and menuPage is assigned here; the other stays null.
			// Code that touches either must branch on the EFID the same way.
			if (Helper.Settings.Current.EFID == "")
			{
				menuPageNonLogin = new DravoDor.UI.Views.Main.MenuPageNonLogin(this);
				Master = menuPageNonLogin;

				menuPageNonLogin.listView.ItemSelected += OnItemSelected;
			}
			else
			{
				menuPage = new MenuPage(this);
				Master = menuPage;

				menuPage.listView.ItemSelected += OnItemSelected;

				var vm = new StartupViewModel();
				// The profile load runs only for a logged-in user, with an empty string as the
				// command parameter.
				vm.LoadPOSTMyProfileCommand.Execute("");
			}

			pages.Add(
				0,
				new ElneTorNavigationPage(new MainPage())
				);

			if (Helper.Settings.Current.EFID != "")
			{
				pages.Add(
			 2,
			 new ElneTorNavigationPage(new DravoDor.Views.MyPackages.PackageHistory())
			);

				pages.Add(
				 3,
				 new ElneTorNavigationPage(
					new DravoDor.Views.Ride.MyRides("", "", true, false)
					));

				pages.Add(
				 4,
				 new ElneTorNavigationPage(
					new DravoDor.Views.Notifications.MyNotifications()
					));

			}

			Detail = pages[0];

			#region Position
			// Unsubscribing before subscribing keeps a second RootPage from leaving an extra
			// handler on the same message.
			MessagingService.Current.Unsubscribe("LocationServiceChanged");
			MessagingService.Current.Subscribe("LocationServiceChanged",
				async (s) => {



					try
					{

						// The request asks for best accuracy and gives up after 15 seconds. A
						// timeout or any other exception drops to the last-known-location fallback
						// below.
						var request = new GeolocationRequest()
						{
							DesiredAccuracy = GeolocationAccuracy.Best,
							Timeout = TimeSpan.FromSeconds(15)
						};
						var position = await Geolocation.GetLocationAsync(request);
						Settings.Current.Latitude = position.Latitude;
						Settings.Current.Longitude = position.Longitude;

						MessagingService.Current.SendMessage("PositionChanged");
						// The sync time is stamped only after a fresh fix, never when the fallback
						// position is used.
						Settings.Current.LastSyncLocation = DateTime.Now;
					}
					catch (Exception)
					{
						try
						{
							var position = await Geolocation.GetLastKnownLocationAsync();
							// The last known location can be null. In that case the coordinates
							// keep their old values and no PositionChanged is sent.
							if (position != null)
							{
								Settings.Current.Latitude = position.Latitude;
								Settings.Current.Longitude = position.Longitude;

								MessagingService.Current.SendMessage("PositionChanged");
							}
						}
						catch (Exception)
						{
							// Without location rights or service the stored coordinates stay as they were.
						}
					}
				});
			// Firing the message right after subscribing fetches a position as soon as the root
			// page is built.
			MessagingService.Current.SendMessage("LocationServiceChanged");
			#endregion


			MessagingService.Current.Unsubscribe("ShowHome");
            MessagingService.Current.Subscribe("ShowHome",
                async (s) => 
                {
                    Detail = pages[0];
                });

            MessagingService.Current.Unsubscribe("ShowMenu");
            MessagingService.Current.Subscribe("ShowMenu",
                (s) =>
                {
                    IsPresented = true;
                });
		}

		void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Anything that is not a MasterPageItem is ignored. This includes the null selection
			// raised when the selection is cleared below, so the handler does not run twice.
			var item = e.SelectedItem as MasterPageItem;
			if (item != null)
			{
				// Clearing the selection lets the same menu item be tapped again later.
				if (Helper.Settings.Current.EFID == "")
					menuPageNonLogin.listView.SelectedItem = null;
				else
					menuPage.listView.SelectedItem = null;

				IsPresented = false;
				// The switch matches on the displayed title. A title with no case here only closes
				// the menu.
				switch (item.Title)
				{
					// Opens the same MyLinkCredit page as the "My Link Credit" entry.
					case "My Family Members":
						IsPresented = false;

						Navigation.PushModalAsync(new ElneTorNavigationPage(new DravoDor.UI.Views.LinkCredit.MyLinkCredit("My Link Credit", true, true)));

						break;

					case "Login":
						IsPresented = false;

						ElneTorNavigationPage loginPage = new ElneTorNavigationPage(new Views.Login.Login("Login", true, true));
						Navigation.PushModalAsync(loginPage);

						break;
					case "Link Privileges":
						// Shows home first and then sends a message for its subscribers to act on.
						Detail = pages[0];
						MessagingService.Current.SendMessage("ShowLPList");
						break;

					case "All Stations":
						Detail = pages[0];
						MessagingService.Current.SendMessage("ShowStationList");
						break;
					case "Home":
					case "Main":
						Detail = pages[0];
						break;

					case "My Link Credit":

						var linkCreditPage = new ElneTorNavigationPage(new DravoDor.UI.Views.LinkCredit.MyLinkCredit("My Link Credit", true, true));
						Navigation.PushModalAsync(linkCreditPage);

						break;

					case "Buy Package":
						string poid = Helper.Settings.Current.Poid;

						// The package list opens only when Poid is empty or null; any other Poid
						// shows the active-package alert.
						if (Helper.Settings.Current.Poid == "" || Helper.Settings.Current.Poid == null)
						{
							IsPresented = false;

							var vm = new DravoDor.Views.Packages.AllPackages("Buy Package", true, true);

							ElneTorNavigationPage purchasePage = new ElneTorNavigationPage(vm);

							Navigation.PushModalAsync(purchasePage);
						}
						else
							MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
							{
								Title = "Active Package",
								Message = "You have active package. Please clear your current package before purchasing new package.",
								Cancel = "OK"
							});

						break;

					case "My Account":
					case "My Profile":

						ElneTorNavigationPage myAccountPage = new ElneTorNavigationPage(new DravoDor.UI.Views.Account.MyAccount("My Profile", true, true));

						IsPresented = false;
						Navigation.PushModalAsync(myAccountPage);

						break;
					case "Package History":

						// Key 2 exists only if the EFID was non-empty when the constructor ran;
						// key 3 below follows the same rule.
						Detail = pages[2];
						break;
					case "Ride History":
						Detail = pages[3];
						break;
					case "Notification":
						MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
						{
							Title = "In Progress",
							Message = "Pages in progress.",
							Cancel = "OK"
						});
						break;
					case "Contact Us":
						ElneTorNavigationPage aboutPage = new ElneTorNavigationPage(new DravoDor.UI.Views.About.ContactUs("Contact Us", true, true));

						IsPresented = false;
						Navigation.PushModalAsync(aboutPage);
						break;
					case "How It Works":
						ElneTorNavigationPage tutorialPage = new ElneTorNavigationPage(new DravoDor.Views.Startup.IntroPage("Tutorial", true, true));

						IsPresented = false;
						Navigation.PushModalAsync(tutorialPage);
						break;
					case "FAQ":
						break;
					case "Logout":
						MessagingService.Current.SendMessage<MessagingServiceQuestion>("question", new MessagingServiceQuestion
						{
							Title = "Logout",
							Question = "Confirmed Logout?",
							Positive = "Yes",
							Negative = "No",
							OnCompleted = (result) =>
							{
								// Only a confirmed answer clears the EFID and broadcasts "logout".
								// Answering No leaves everything unchanged.
								if (result)
								{
									Helper.Settings.Current.EFID = "";
									MessagingService.Current.SendMessage("logout");
								}
							}
						});

						break;

				}
			}
		}

	}
}
