using System.Linq;
using DravoDor.Server;
using Xunit;

namespace DravoDor.Tests
{
    /// <summary>Ride tracking: the head's location service hands the phone's GPS fixes to Settings.CheckRideStatus.</summary>
    public class RideTrackingTests
    {
        [Fact]
        public void AnUnlockedBikeIsTrackedUntilAFixFindsItDocked()
        {
            using (var device = new Device())
            {
                // A member with a package, whose e-mail the app tracks rides for.
                Helper.Settings.Current.EFID = "EF1002";
                Helper.Settings.Current.Email = "daniel.tan@bikeshare.example";
                device.Start();
                device.Run("wait 1");
                device.Tap("icon_scan.png");
                device.Run("scan ELNETOR-0101");
                device.Run("wait 1");
                device.Tap("<CONFIRM>");
                Assert.Contains("Bike No:", device.See("Bike No:"));
                var ride = ServerHost.StoreOf(device.Server).Rides.Single();

                device.Run("gps 3.1545 101.7140");
                device.Run("gps 3.1550 101.7142"); // 60 m on: kept
                device.Run("gps 3.1580 101.7160"); // 380 m on: dropped
                device.Run("gps 3.1582 101.7161"); // 25 m on from there: kept
                device.Run("wait 1");
                Assert.Equal(new[] { 3.1545, 3.1550, 3.1582 }, ride.Route.Select(p => p[0]));

                // Off the home page, whose own ride poll stops, the next fix finds the bike docked.
                device.Tap("icon_menu.png");
                device.Tap("row: Contact Us");
                ServerHost.Dock("101", "3");
                device.Run("gps 3.1551 101.7143");
                for (int i = 0; i < 20 && ride.TrackEnd == null; i++)
                    device.Run("wait 0.5");
                Assert.NotNull(ride.TrackEnd);
                Assert.Equal(ride.OrderNo, Helper.Settings.Current.LastRideId);
                var home = device.Tap("Cancel");
                Assert.DoesNotContain("Bike No:", home);
                Assert.Contains("icon_scan.png", home);
            }
        }
    }
}
