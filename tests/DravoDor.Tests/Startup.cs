/*
 * Drives a simulated device through app startup to check the first screen: the welcome screen when
 * no member ID is stored, and the home page with its member menu once one is.
 */
using Xunit;

// The app's statics (Xamarin.Forms, the settings, the messaging service) are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DravoDor.Tests
{
    public class Startup
    {
        [Fact]
        public void FirstStartShowsTheWelcomeScreenAndAStoredMemberSkipsIt()
        {
            using (var device = new Device(server: false))
            {
                Assert.Contains("Welcome To ElneTor", device.Screen);
                Assert.Contains("Get Started", device.Screen);

                // The ID is set only after the first screen is checked, and then Start runs
                // startup again so that it begins with the ID stored.
                Helper.Settings.Current.EFID = "EF1001";
                Assert.DoesNotContain("Welcome To ElneTor", device.Start());
            }
        }

        [Fact]
        public void AStoredMemberStartsOnTheHomePageWithTheMemberMenu()
        {
            using (var device = new Device())
            {
                Helper.Settings.Current.EFID = "EF1002";
                Assert.Contains("== Home ==", device.Start());
                var menu = device.Tap("icon_menu.png");
                Assert.Contains("row: Buy Package", menu);
                Assert.Contains("row: Logout", menu);
            }
        }
    }
}
