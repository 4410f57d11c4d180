/*
 * Drives the app's account flows on a Device against its server and checks both the screens and
 * the server's member store. LoginPage taps from the welcome screen to the login page, while
 * MyAccount puts a member's EFID and email in the settings before Start and then opens My Profile
 * from the menu. Each test taps, types and answers alerts through the device and checks the screen
 * text that Tap returns. Where a value must have reached the server, the test reads it back with
 * ServerHost.StoreOf(d.Server).MemberByEmail.
 */
using DravoDor.Server;
using Xunit;

namespace DravoDor.Tests
{
    /// <summary>The account jobs: sign up, reset password, terms, the account pages, log out.</summary>
    public class AccountJobs
    {
        /// <summary>
        /// Starts a new device and taps through the welcome screen to the login page; the caller
        /// owns the device and disposes it.
        /// </summary>
        static Device LoginPage()
        {
            var device = new Device();
            device.Tap("Get Started");
            device.Tap("Login / Signup");
            return device;
        }

        /// <summary>A stored member on the My Profile summary.</summary>
        static Device MyAccount()
        {
            var device = new Device();
            // These settings are filled before Start so the app starts with this member already
            // stored, as the logout test also does, and no login is needed.
            Helper.Settings.Current.EFID = "EF1001";
            Helper.Settings.Current.Email = "aisyah.rahman@mail.example";
            device.Start();
            device.Tap("icon_menu.png");
            device.Tap("row: My Profile");
            return device;
        }

        [Fact]
        public void ANewMemberSignsUpCompletesTheRegistrationAndGetsTheMemberHome()
        {
            using (var d = LoginPage())
            {
                d.Tap("Signup Now");
                // An empty form must stop at the fields alert, which is answered with OK before
                // the fields are typed.
                Assert.Contains("Please fill up all the fields.", d.Tap("<Continue>"));
                d.Run("answer OK");
                d.Type("First Name", "Nurul");
                d.Type("Last Name", "Huda");
                d.Type("Email", "nurul.huda@mail.example");
                d.Type("Password", "nurul123");
                d.Type("Confirm Password", "nurul123");
                d.Type("Phone Number", "0113334455");
                // The tappable field opens a choice that lists Indonesia, and answering it sets
                // the country.
                Assert.Contains("<Indonesia>", d.Tap("(tappable)"));
                d.Run("answer Indonesia");
                Assert.Contains("ElneTor Package Terms and Conditions", d.Tap("Terms and Conditions"));
                d.Tap("Cancel");
                // Continue now leads to a second registration page, where the names and phone are
                // typed again before Update.
                Assert.Contains("Please complete the registration", d.Tap("<Continue>"));

                d.Type("First Name", "Nurul");
                d.Type("Last Name", "Huda");
                d.Type("Phone Number", "0113334455");
                var home = d.Tap("<Update>");
                Assert.Contains("== Home ==", home);
                Assert.Contains("nurul.huda@mail.example", home);
                // The password typed at sign-up must reach the server's store unchanged.
                Assert.Equal("nurul123", ServerHost.StoreOf(d.Server).MemberByEmail("nurul.huda@mail.example").password);
            }
        }

        [Fact]
        public void TheMailedResetCodeLogsIn()
        {
            using (var d = LoginPage())
            {
                d.Tap("Forgot Password");
                Assert.Contains("Please fill up all the fields.", d.Tap("<Reset Password>"));
                d.Run("answer OK");
                d.Type("Please Enter Email", "aisyah.rahman@mail.example");
                // After the success alert, the email is typed again before logging in.
                Assert.Contains("Success. We have sent", d.Tap("<Reset Password>"));
                d.Run("answer OK");
                d.Type("Please Enter Email", "aisyah.rahman@mail.example");
                // The reset code is read straight from the server's store and used as the
                // password, so the test passes only if that code logs in.
                d.Type("Please Enter Password", ServerHost.StoreOf(d.Server).MemberByEmail("aisyah.rahman@mail.example").ResetCode);
                Assert.Contains("== Home ==", d.Tap("<Login>"));
            }
        }

        [Fact]
        public void TheLoginPageShowsTheTermsPage()
        {
            using (var d = LoginPage())
            {
                var terms = d.Tap("Terms and Conditions");
                Assert.Contains("== Terms & Conditions ==", terms);
                Assert.Contains("ElneTor Package Terms and Conditions", terms);
                Assert.Contains("<Login>", d.Tap("Cancel"));
            }
        }

        [Fact]
        public void TheProfileIsEditedWithThePickersAndAnotherEditKeepsTheNationality()
        {
            using (var d = MyAccount())
            {
                Assert.Contains("AISYAH RAHMAN", d.Screen);
                Assert.Contains("920418-14-5566", d.Tap("View My Profile"));
                d.Tap("Edit My Profile");
                // Each picker is opened by tapping the row that shows its current value and is
                // then answered with the new one.
                d.Tap("] Female");
                d.Run("answer Male");
                d.Tap("] 1992");
                d.Run("answer 1985");
                d.Tap("] Malaysia");
                d.Run("answer Indonesia");
                var profile = d.Tap("<Update>");
                Assert.Contains("'Sex': Male", profile);
                // Only the year was picked, so the birth date keeps its month and day, 04-18, with
                // the year 1985.
                Assert.Contains("1985-04-18", profile);
                Assert.Contains("'Country': Indonesia", profile);

                // A second edit that leaves the country picker alone must keep Indonesia.
                d.Tap("Edit My Profile");
                // The quotes in the name check that it reaches the store character for character.
                d.Type("First Name", "Nur \"Aisyah\"");
                d.Type("Phone Number", "0111111111");
                profile = d.Tap("<Update>");
                Assert.Contains("0111111111", profile);
                Assert.Contains("'Country': Indonesia", profile);
                Assert.Equal("Nur \"Aisyah\"", ServerHost.StoreOf(d.Server).MemberByEmail("aisyah.rahman@mail.example").firstName);

                // With the server gone, the update and the profile reload each say so.
                d.Server.StopAsync().Wait();
                d.Tap("Edit My Profile");
                // With the server stopped, Update leaves the Edit Profile page showing behind an
                // alert, which is answered with OK.
                Assert.Contains("-- Edit Profile --", d.Tap("<Update>"));
                d.Run("answer OK");
                d.Tap("Cancel");
                Assert.Contains("-- My Profile --", d.See("-- My Profile --"));
            }
        }

        [Fact]
        public void TheEmergencyContactIsSavedAndShownAgain()
        {
            using (var d = MyAccount())
            {
                d.Tap("My Emergency Contact");
                Assert.Contains("Please fill up all the fields.", d.Tap("<Update>"));
                d.Run("answer OK");
                // The quoted name checks that the contact reaches the server and comes back
                // unchanged.
                d.Type("First Name", "Rahman \"Ali\"");
                d.Type("Phone Number", "0125556666");
                d.Tap("<Update>");
                var contact = d.Tap("My Emergency Contact");
                Assert.Contains("Rahman \"Ali\"", contact);
                Assert.Contains("0125556666", contact);
            }
        }

        [Fact]
        public void AWrongCurrentPasswordIsRefusedAndTheRightOneChangesIt()
        {
            using (var d = MyAccount())
            {
                d.Tap("Change Password");
                // The three password fields are typed by index, counting from the one Find
                // returns, not by placeholder.
                int current = d.Find("'Please Enter Password"); // then New and Confirm
                d.Run("type " + current + " wrong");
                d.Run("type " + (current + 1) + " aisyah456");
                d.Run("type " + (current + 2) + " aisyah456");
                Assert.Contains("Current password is incorrect.", d.Tap("<Change Password>"));
                d.Run("answer OK");
                // Only the current password is retyped; the new and confirm fields keep aisyah456.
                d.Run("type " + current + " aisyah123");
                // A successful change goes back to the list that has the Change Password row.
                Assert.Contains("row: Change Password", d.Tap("<Change Password>"));
                Assert.Equal("aisyah456", ServerHost.StoreOf(d.Server).MemberByEmail("aisyah.rahman@mail.example").password);
            }
        }

        [Fact]
        public void LogOutAsksClearsTheSettingsAndTheNextStartShowsTheWelcomeScreen()
        {
            using (var d = new Device())
            {
                Helper.Settings.Current.EFID = "EF1001";
                d.Start();
                d.Tap("icon_menu.png");
                Assert.Contains("Confirmed Logout?", d.Tap("row: Logout"));
                Assert.Contains("Welcome To ElneTor", d.Run("answer Yes"));
                // Logging out leaves EFID and Email as empty strings, not null.
                Assert.Equal("", Helper.Settings.Current.EFID);
                Assert.Equal("", Helper.Settings.Current.Email);
                Assert.Contains("Welcome To ElneTor", d.Start());
            }
        }
    }
}
