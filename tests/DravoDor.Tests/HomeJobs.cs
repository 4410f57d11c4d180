/*
 * Runs the home map's guest and member flows on a phone against a test server and checks the
 * screen text the Device renders. Guest resets the static GPS position, can set a fix, taps Get
 * Started and waits for the map's loads. Rows pulls the names out of list rows. Some tests edit
 * the server's store or the shared settings before the app loads, and Start restarts the app to
 * check what persists.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DravoDor.Server;
using Xunit;

namespace DravoDor.Tests
{
    /// <summary>The home map's jobs, run on the phone against the server stand-in as a new user would.</summary>
    public class HomeJobs
    {
        /// <summary>
        /// A given fix is set before Get Started, so the first map load already has it. The
        /// one-second wait lets the markers load before the caller reads the screen.
        /// </summary>
        static Device Guest(string gps = null)
        {
            // The GPS stand-in is process-wide: each run starts without a fix.
            Xamarin.Essentials.Geolocation.DevicePosition = null;
            var device = new Device();
            if (gps != null)
                device.Run("gps " + gps);
            device.Tap("Get Started");
            device.Run("wait 1");
            return device;
        }

        /// <summary>
        /// Takes each row's name, skipping an optional number and bar, and stops at the next bar or
        /// line end. For example, "row: 4 | KL Sentral" gives "KL Sentral", with trailing spaces
        /// trimmed.
        /// </summary>
        static string[] Rows(string screen) => Regex.Matches(screen, @"row: (?:\d+ \| )?([^|\n]+)").Select(m => m.Groups[1].Value.Trim()).ToArray();

        [Fact]
        public void GetStartedOpensTheGuestHomeWithTheGuestMenu()
        {
            using (var device = Guest())
            {
                Assert.Contains("Login / Signup", device.Screen);
                Assert.DoesNotContain("PURCHASE PACKAGE", device.Screen);
                // The guest menu has exactly these five rows, in this order.
                Assert.Equal(new[] { "Home", "All Stations", "Link Privileges", "How It Works", "Contact Us" }, Rows(device.Tap("icon_menu.png")));
                Assert.Contains("Login / Signup", device.Tap("row: Home"));
            }
        }

        [Fact]
        public void TheTutorialStaysDismissedAndHowItWorksShowsItAgain()
        {
            using (var device = Guest())
            {
                Assert.Contains("slide 8/8: Mobile Data / Wifi", device.Screen);
                // After Dismiss, a restart with Start shows no tutorial, so the dismissal survives
                // restarts. Only How It Works brings the tutorial back.
                Assert.DoesNotContain("slide 1/8", device.Tap("Dismiss"));
                device.Start();
                Assert.DoesNotContain("Dismiss", device.Tap("Get Started"));
                device.Tap("icon_menu.png");
                var tutorial = device.Tap("row: How It Works");
                Assert.Contains("== Tutorial ==", tutorial);
                Assert.Contains("slide 8/8: Mobile Data / Wifi", tutorial);
                Assert.Contains("Login / Signup", device.Tap("Cancel"));
            }
        }

        [Fact]
        public void TheTogglesHideEachKindAndAStationReloadKeepsThemHidden()
        {
            Xamarin.Essentials.Geolocation.DevicePosition = null;
            using (var device = new Device())
            {
                // Perdana Botanical Garden at volt 0.5: only stations above 0.5 get a pin.
                ServerHost.StoreOf(device.Server).Data.stations[6].volt = "0.5";
                device.Tap("Get Started");
                // With that pin hidden, 9 markers remain.
                Assert.Contains("map: 9 markers", device.Run("wait 1"));
                Assert.DoesNotContain("Perdana", device.Screen);
                // The first checked box hides one kind, leaving 3; the second box hides the rest.
                Assert.Contains("map: 3 markers", device.Tap("checkbox_70x70_checked.png"));
                Assert.Contains("map: 0 markers", device.Tap("checkbox_70x70_checked.png"));
                device.Tap("icon_menu.png");
                device.Tap("row: All Stations");
                // Opening All Stations and cancelling does not bring the hidden markers back.
                Assert.Contains("map: 0 markers", device.Tap("Cancel"));
                // Re-checking the first box brings back 6 station pins and no partner marker. So
                // the 9 were 6 stations plus 3 partners, and the first box was the stations
                // toggle.
                var stations = device.Tap("checkbox_70x70_unchecked.png");
                Assert.Contains("map: 6 markers", stations);
                Assert.DoesNotContain("marker: Link Privilege", stations);
            }
        }

        [Fact]
        public void LocateMeMovesTheMapToTheFixAndItsPopupShowsTheAddress()
        {
            using (var device = Guest())
            {
                // No fix: the map stays where it opened.
                Assert.Contains("centre 5.421512,100.341369", device.Tap("CurrentlocationMain_80x80.png"));
                Assert.DoesNotContain("My Location", device.Screen);
                device.Run("gps 3.1455 101.6953");
                // The 11 markers are the station and partner pins plus one for My Location.
                Assert.Contains("map: 11 markers, centre 3.1455,101.6953", device.Tap("CurrentlocationMain_80x80.png"));
                Assert.Contains("popup: My Location / Kuala Lumpur", device.Tap("marker: My Location"));
                // The popup shows a short form of the place, while the full address is kept in the
                // shared settings.
                Assert.Equal("Jalan Hang Kasturi, Kuala Lumpur, 50050", Helper.Settings.Current.CurrentFullAddress);
                // Its popup, unlike a station's, opens no directions.
                Assert.DoesNotContain("maps app", device.Tap("popup:"));
            }
        }

        [Fact]
        public void TheListsSortByDistanceAndAChosenRowMovesTheMapThere()
        {
            using (var device = Guest("3.1478 101.6953"))
            {
                device.Tap("icon_menu.png");
                var stations = device.Tap("row: All Stations");
                // The rows are sorted nearest first from the fix.
                Assert.Equal(new[] { "Merdeka Square", "Central Market", "Bukit Bintang", "KL Sentral", "KLCC Park" }, Rows(stations));
                // Tapping a row centres the map on that station's coordinates.
                Assert.Contains("centre 3.134,101.686", device.Tap("row: 4 | KL Sentral"));
                device.Tap("icon_menu.png");
                // The partner list is sorted the same way, and a row tap centres the map the same
                // way.
                Assert.Equal(new[] { "Roda Bike Service", "Kopi Kenari Cafe", "Buku Sentral" }, Rows(device.Tap("row: Link Privileges")));
                Assert.Contains("centre 3.1336,101.6871", device.Tap("row: Buku Sentral"));
            }
        }

        [Fact]
        public void TheAdOpensItsPageOnMoreClosesAndWithoutAnImageIsNotShown()
        {
            using (var device = Guest())
            {
                Assert.Contains("Ride KL this weekend", device.Screen);
                var page = device.Tap("website");
                // The link opens the ad's page from the server in the web view. Cancel then
                // returns to a home without the ad.
                Assert.Contains("web: " + device.Url + "/public/ad/1.html", page);
                Assert.Contains("Pick up a bike at KLCC Park", page);
                Assert.DoesNotContain("Ride KL this weekend", device.Tap("Cancel"));
                device.Start();
                device.Tap("Get Started");
                device.Run("wait 1");
                // After a restart the ad shows again, and Close hides it.
                Assert.DoesNotContain("Ride KL this weekend", device.Tap("Close"));
                // With an empty image URL, the next start does not show the ad at all.
                ServerHost.StoreOf(device.Server).Data.ads[0].imageurl = "";
                device.Start();
                device.Tap("Get Started");
                Assert.DoesNotContain("Ride KL this weekend", device.Run("wait 1"));
            }
        }

        [Fact]
        public void TheMemberPanelShowsThePackageTimeLeftAndTheRideInProgress()
        {
            using (var device = new Device())
            {
                // Setting only the EFID is enough for the app to start as a member and load its
                // active package.
                Helper.Settings.Current.EFID = "EF1002";
                device.Start();
                Assert.Matches(@"Active Package:\s+\d+days, \d+hrs, \d+mins", device.Run("wait 1"));
                device.Tap("icon_menu.png");
                // Buy Package is refused with an alert while a package is active.
                Assert.Contains("-- Active Package --", device.Tap("row: Buy Package"));
                device.Run("answer OK");
                device.Tap("icon_scan.png");
                // Scanning a bike's code and confirming starts a ride.
                device.Run("scan ELNETOR-0101");
                device.Run("wait 1");
                device.Tap("<CONFIRM>");
                var home = device.Run("wait 1");
                // During a ride the panel shows the bike and duration instead of the package, and
                // the scan button is hidden.
                Assert.Matches(@"Bike No:\s+PG101\s+Duration:\s+0 Mins\s+Please Check Bike Docking", home);
                Assert.DoesNotContain("icon_scan.png", home);
            }
        }
    }
}
