/*
 * Drives a logged-in member through the app's menu pages: link credit balance and top-ups, the
 * family plan, issue reports, the contact page and the settings' push calls. Member lets a test
 * edit the server's store first, then writes the member's ids into the shared settings and starts
 * the app. Each test checks the rendered screen text and the server's store, which the app's calls
 * change. Card payments depend on the static DropInActivity.TestNonce and on posting that same
 * nonce to the server's test pay endpoint.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Com.Braintreepayments.Api.Dropin;
using DravoDor.Server;
using Xamarin.Forms;
using Xunit;

namespace DravoDor.Tests
{
    /// <summary>Link credit, top-up, family plan, issue reports, contact us and the settings' public calls.</summary>
    public class CreditReportContactJobs
    {
        /// <summary>A member who logged in before (the Login page stored EFID, e-mail and card customer id), back
        /// in the app a second time, so the settings of the first start's loads are there.</summary>
        static Device Member(string email, System.Action<Store> data = null)
        {
            // Each call gets a fresh phone with its own server, and the store comes from that
            // server, so edits made here reach what the app will load.
            var d = new Device();
            var s = ServerHost.StoreOf(d.Server);
            // The edits run before the member lookup and before any Start, so the app's first
            // loads already see them; with no callback the seeded data stays as is.
            data?.Invoke(s);
            var m = s.MemberByEmail(email);
            // These three values make the app start as logged in without running the login page;
            // Settings.Current is shared, so each test overwrites what the last one left.
            Helper.Settings.Current.EFID = m.efid;
            Helper.Settings.Current.Email = m.email;
            Helper.Settings.Current.CustomerID = m.customerId;
            d.Start();
            d.Start();
            return d;
        }

        /// <summary>
        /// Marks the nonce paid on the server. Until this post, a top-up with that nonce is
        /// answered "Payment not confirmed"; afterwards it succeeds. Wait blocks until the server
        /// has the record.
        /// </summary>
        static void PayNonce(Device d, string nonce) =>
            new HttpClient().PostAsync(d.Url + "/test/pay", new FormUrlEncodedContent(new Dictionary<string, string> { ["nonce"] = nonce })).Wait();

        [Fact]
        public void MyLinkCreditOpensFromTheMemberMenuAndFromTheFamilyPlanCaptionInItsHeader()
        {
            using var d = Member("daniel.tan@bikeshare.example", s =>
            {
                // The logged-in member is EF1002 (a later test finds its push token there).
                // Putting it under EF1001's plan is what makes the menu header show the family
                // plan caption.
                s.MemberByEfid("EF1001").familyplan = "-1";
                s.MemberByEfid("EF1002").familyplan = "EF1001";
            });
            // The page is reached two ways: first by the menu row, then, after Cancel, by the
            // header's family plan caption. Both show the same RM 15.00 balance.
            d.Tap("icon_menu.png");
            var page = d.Tap("row: My Link Credit");
            Assert.Contains("DANIEL TAN", page);
            Assert.Contains("RM 15.00", page);
            d.Tap("Cancel");
            d.Tap("icon_menu.png");
            Assert.Contains("RM 15.00", d.Tap("You are currently under family plan."));
        }

        [Fact]
        public void ATopUpByTheCardDropInFailsUnpaidAndOncePaidRaisesTheBalanceAndOpensAFreshHome()
        {
            using var d = Member("daniel.tan@bikeshare.example");
            d.Tap("icon_menu.png");
            // The header's credit line includes the balance, so this exact text only matches while
            // the balance is RM 15.00.
            d.Tap("Link Credit RM 15.00");   // the header's credit line
            d.Tap("<Top Up Link Credit>");
            // The drop-in hands back this static nonce instead of asking for a card. The finally
            // clears it so later tests in the process do not pay with it.
            DropInActivity.TestNonce = "nonce-card-1";
            try
            {
                d.Tap("RM 50");
                Assert.Contains("Confirmed Topup RM50?", d.Screen);
                // The nonce is not paid yet, so RM 50 is refused and the balance stays at 15.00.
                Assert.Contains("Error topping up credit: Payment not confirmed", d.Run("answer Yes"));
                d.Run("answer OK");
                PayNonce(d, "nonce-card-1");
                // The same nonce is now paid, so a fresh choice of RM 20 goes through.
                d.Tap("RM 20");
                Assert.Contains("Success. Thank you for topping up LinkCredit", d.Run("answer Yes"));
            }
            finally { DropInActivity.TestNonce = null; }
            Assert.Contains("== Home ==", d.Run("answer OK"));
            d.Tap("icon_menu.png");
            // Worked: 15.00 to start, the refused RM 50 adds nothing, and the paid RM 20 brings it
            // to 35.00. The header text must show that sum for the tap to find it.
            var page = d.Tap("Link Credit RM 35.00");
            Assert.Contains("RM 35.00", page);
            Assert.Contains("row: RM 20 LINK CREDIT", page);
        }

        [Fact]
        public void AnUnpaidTopUpOnThePaymentPageClosesTheTopUpAndAsksThePageForTheChosenAmount()
        {
            // The other member, EF1001, has its credit flag set before start. With no balance the
            // header shows no credit line, so the page is reached through the menu row.
            using var d = Member("aisyah.rahman@mail.example", s => s.MemberByEfid("EF1001").enableLinkCredit = "1");
            Assert.DoesNotContain("Link Credit RM", d.Tap("icon_menu.png"));   // no balance, no credit line
            d.Tap("row: My Link Credit");
            d.Tap("<Top Up Link Credit>");
            d.Tap("RM 100");
            d.Run("answer Yes");
            // If the card method shows a web page, the test goes straight to the server's error
            // page, where an unpaid payment ends.
            d.Run("answer Credit/Debit Card");
            // Unpaid, the card page ends on its error page (once it waits for its holder, issue 9, the test says so).
            if (d.Screen.Contains("web: "))
                d.Run("go " + d.Url + "/wa_error.php");
            // An unpaid payment closes the top-up and returns to My Link Credit with the balance
            // unchanged.
            Assert.Contains("== My Link Credit ==", d.Screen);
            Assert.Contains("RM 0.00", d.Screen);
            // The server still records the payment request with the chosen amount, stored as a
            // string.
            Assert.Equal("100", ServerHost.StoreOf(d.Server).Payments.Last().Amount);
        }

        [Fact]
        public void TheHiddenAddFamilyMemberPageRefusesAnUnknownEmailAndAddsAMember()
        {
            using var d = Member("daniel.tan@bikeshare.example");
            d.Tap("icon_menu.png");
            d.Tap("row: My Link Credit");
            // Its "Add Family Member" button is never shown (ShowAddMember is always false): its command, as a tap would run it.
            var page = (NavigationPage)Application.Current.MainPage.Navigation.ModalStack.Last();
            // The command is queued on the UI thread, as a tap would run it.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => ((UI.Views.LinkCredit.MyLinkCreditViewModel)page.CurrentPage.BindingContext).ItemTap.Execute("AddFamily"));
            // This gives the queued command time to open the add page before any typing.
            d.Run("wait 0.5");
            // The email entry is found as the empty one.
            d.Run("type " + d.Find("entry ''") + " nobody@mail.example");
            // An email with no member is refused with an alert and the page stays open, so the
            // entry is filled again after OK.
            Assert.Contains("-- Add Family Member --", d.Tap("<Add>"));
            d.Run("answer OK");
            d.Run("type " + d.Find("entry ''") + " aisyah.rahman@mail.example");
            Assert.Contains("== My Link Credit ==", d.Tap("<Add>"));
            // The added member is EF1001. Its family plan field now holds the adder's EFID.
            Assert.Equal("EF1002", ServerHost.StoreOf(d.Server).MemberByEfid("EF1001").familyplan);
        }

        [Fact]
        public void AReportNeedsTheMandatoryFieldsAndAnIssueTypeThenGoesWithItsGpsAddressAndPhoto()
        {
            using var d = Member("daniel.tan@bikeshare.example");
            // The file goes into the phone's data folder, where the camera command can hand it to
            // the page. Later its bytes are compared with what the server stored.
            var photo = Path.Combine(d.Data, "dock.png");
            File.WriteAllBytes(photo, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 });
            d.Tap("icon_menu.png");
            d.Tap("New Report");
            // Clearing the address leaves a mandatory field empty, so the first Submit fails
            // before the issue type is checked.
            d.Type("Location/Address", "");
            Assert.Contains("Please fill up all mandatory fields.", d.Tap("<Submit>"));
            d.Run("answer OK");
            // The fix lets the location icon fill the address. With the address set, Submit
            // reaches the next check, the issue type.
            d.Run("gps 3.1466 101.7110");
            Assert.Contains("Jalan Bukit Bintang, Kuala Lumpur", d.Tap("CurrentlocationMain_80x80.png"));
            Assert.Contains("Please select issue encountered.", d.Tap("<Submit>"));
            d.Run("answer OK");
            d.Tap("Please Select Issue Encountered");
            d.Run("answer Station Issue");
            d.Type("Enter Bike No", "104");
            d.Type("Descriptions", "The dock will not release the bike");
            d.Tap("Upload Photo");
            d.Run("answer Camera");
            d.Run("photo " + photo);
            // The issue type becomes the report's title; the bike number, description and filled
            // address are stored as given.
            Assert.Contains("has been received.", d.Tap("<Submit>"));
            Assert.DoesNotContain("== New Report ==", d.Run("answer OK"));
            var store = ServerHost.StoreOf(d.Server);
            var report = store.Reports.Single();
            Assert.Equal(new[] { "Station Issue", "104", "The dock will not release the bike" }, new[] { report.title, report.bike, report.description });
            Assert.StartsWith("Jalan Bukit Bintang", report.location);
            // The photo is uploaded as its own record, and the report keeps a URL ending in that
            // record's id.
            Assert.EndsWith("/public/report/photos/" + store.Photos.Single().Id, report.imageURL);
            Assert.Equal(File.ReadAllBytes(photo), store.Photos.Single().Bytes);

            // A photo taken and removed again is not sent (the report closes back to the menu).
            d.Tap("New Report");
            // This report has no bike number or description, which are not needed. The photo is
            // added and then removed with its X.
            d.Tap("CurrentlocationMain_80x80.png");
            d.Tap("Please Select Issue Encountered");
            d.Run("answer Station Issue");
            d.Tap("Upload Photo");
            d.Run("answer Camera");
            d.Run("photo " + photo);
            d.Tap("] X");
            Assert.Contains("has been received.", d.Tap("<Submit>"));
            d.Run("answer OK");
            // There are two reports but still one photo, so the removed photo was never uploaded.
            Assert.Equal(2, store.Reports.Count);
            Assert.Single(store.Photos);

            // With the server gone, a report says it was not sent.
            d.Tap("New Report");
            d.Type("Location/Address", "KLCC");
            d.Tap("Please Select Issue Encountered");
            d.Run("answer Station Issue");
            // Stopping the server before Submit makes the upload fail. It is not restarted, so
            // this must stay the test's last step.
            d.Server.StopAsync().Wait();
            Assert.Contains("Error Submitting Report", d.Tap("<Submit>"));
        }

        [Fact]
        public void EachContactUsTapOpensWhatThePhoneWouldOpen()
        {
            using var d = Member("daniel.tan@bikeshare.example");
            d.Tap("icon_menu.png");
            d.Tap("row: Contact Us");
            // The page shows no number and no social page addresses: the view model's placeholders.
            Assert.Contains("intent android.intent.action.DIAL tel:YOUR_HOTLINE_NUMBER", d.Tap("phone_call.png"));
            Assert.Contains("intent android.intent.action.VIEW YOUR_WHATSAPP_URL", d.Tap("whatsapp.png"));
            Assert.Contains("intent android.intent.action.VIEW YOUR_FB_MESSENGER_URL", d.Tap("facebook_messenger.png"));
            Assert.Contains("intent android.intent.action.SENDTO mailto:enquiry@rental.example", d.Tap("enquiry@rental.example"));
            Assert.Contains("intent android.intent.action.VIEW YOUR_FACEBOOK_URL", d.Tap("facebook.png"));
            Assert.Contains("intent android.intent.action.VIEW YOUR_INSTAGRAM_URL", d.Tap("instagram.png"));
            // The website link is the one exception: it opens in the app's own web view.
            Assert.Contains("web: http://www.rental.example", d.Tap("http://www.rental.example"));
        }

        [Fact]
        public void ThePushTokenReachesTheServerAndARideLocationItRefusesShowsAnError()
        {
            using var d = Member("daniel.tan@bikeshare.example");
            // No page or head code calls these (no push service in the head): called as the head would.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Helper.Settings.Current.PushTokenToServer("push-token-1"));
            Assert.DoesNotContain("-- Token --", d.Run("wait 0.5"));
            Assert.Equal("push-token-1", ServerHost.StoreOf(d.Server).MemberByEfid("EF1002").PushToken);
            // The server refuses an unknown ride id, and the app then shows an alert titled Token.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Helper.Settings.Current.PushLocationToServer("RD-unknown", 3.1466, 101.711));
            Assert.Contains("-- Token --", d.Run("wait 0.5"));
        }
    }
}
