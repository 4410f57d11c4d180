/*
 * Walks a new device from the welcome screen to the login page, then logs in a stored member and
 * checks the home screen, the EFID and cert number saved in the settings, and the Logout row in
 * the menu.
 */
using Xunit;

namespace DravoDor.Tests
{
    public class Account
    {
        [Fact]
        public void AMemberLogsInThroughTheLoginPageAndGetsTheMemberHome()
        {
            using (var device = new Device())
            {
                device.Tap("Get Started");
                device.Tap("Login / Signup");
                // A login with empty fields must stop at the alert, which is answered with OK
                // before typing.
                Assert.Contains("Please fill up all the fields.", device.Tap("<Login>"));
                device.Run("answer OK");
                device.Type("Please Enter Email", "aisyah.rahman@mail.example");
                device.Type("Please Enter Password", "aisyah123");
                var home = device.Tap("<Login>");
                Assert.Contains("== Home ==", home);
                Assert.Contains("aisyah.rahman@mail.example", home);
                Assert.Contains("PURCHASE PACKAGE", home);
                Assert.Equal("EF1001", Helper.Settings.Current.EFID);
                Assert.Equal("920418-14-5566", Helper.Settings.Current.CertNo);
                Assert.Contains("row: Logout", device.Tap("icon_menu.png"));
            }
        }
    }
}
