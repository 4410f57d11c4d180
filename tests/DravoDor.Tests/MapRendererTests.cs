/*
 * Checks the markers and popups the head's map renderer draws for stations and partner shops, read
 * from the phone's screen after the guest home loads. Each marker line shows its title, its
 * bar-separated snippet and its chosen icon; a popup line joins its texts with slashes. One test
 * repeats the maintenance check under a comma-decimal culture.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace DravoDor.Tests
{
    /// <summary>The home map as the head's CustomMapRenderer draws it, on the phone against the server stand-in.</summary>
    public class MapRendererTests
    {
        /// <summary>
        /// Opens the guest home with no GPS setup and waits one second for the stations and
        /// partners to load.
        /// </summary>
        static Device Home()
        {
            var device = new Device();
            device.Tap("Get Started");
            device.Run("wait 1");
            return device;
        }

        [Fact]
        public void StationsShowTheIconForTheirBikeCountOrMaintenanceAndPartnersTheirs()
        {
            using (var device = Home())
            {
                // Each station's icon follows its snippet's numbers, station #6 gets the
                // maintenance icon, and a partner gets its own icon with the address and promotion
                // in its snippet.
                Assert.Contains("marker: Station #1: KLCC Park | Station|3|10|1.26 | icon pin_50X50_3", device.Screen);
                Assert.Contains("marker: Station #3: Merdeka Square | Station|1|8|1.22 | icon pin_50X50_1_2", device.Screen);
                Assert.Contains("marker: Station #5: Central Market | Station|0|6|1.21 | icon pin_50X50_1", device.Screen);
                Assert.Contains("marker: Station #6: Chow Kit | Station|1|8|1.05 | icon maintenance", device.Screen);
                Assert.Contains("marker: Link Privilege: Kopi Kenari Cafe | LP|12 Jalan Bukit Bintang, 55100 Kuala Lumpur|10% off any drink for ElneTor riders | icon PL", device.Screen);
            }
        }

        [Fact]
        public void APopupShowsItsTextsAndATapOnItOpensTheMapsAppOnce()
        {
            using (var device = Home())
            {
                Assert.Contains("popup: Station #1: KLCC Park / Total Dock: 10 / Available Bike: 3", device.Tap("marker: Station #1"));
                // Assert.Single fails if one tap on the popup opens the maps app more than once.
                Assert.Single(Regex.Matches(device.Tap("popup:"), "maps app: location 3.1545,101.714"));
                Assert.Contains("popup: Station #6: Chow Kit / Station Under Maintenance / We are sorry for the inconvenience caused.", device.Tap("marker: Station #6"));
                Assert.Contains("popup: Link Privileges: / Kopi Kenari Cafe / Promotion: 10% off any drink for ElneTor riders", device.Tap("marker: Link Privilege: Kopi"));
            }
        }

        [Fact]
        public void OnACommaDecimalPhoneAStationBelowStatus117IsStillUnderMaintenance()
        {
            // New threads now parse and format numbers with a comma decimal separator, so a
            // culture-dependent read of the snippet's decimal would change the result. The finally
            // restores the default for later tests.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("id-ID");
            try
            {
                using (var device = Home())
                {
                    Assert.Contains("Chow Kit | Station|1|8|1.05 | icon maintenance", device.Screen);
                    Assert.Contains("popup: Station #6: Chow Kit / Station Under Maintenance", device.Tap("marker: Station #6"));
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }
    }
}
