/*
 * Runs package purchase, package history, scans and rides through the app after a real login. The
 * server is also driven directly over HTTP for what another phone or the payment side does. Post
 * sends a form and returns the reply; Unlock uses it to start a ride for any member; LogIn lets a
 * test prepare the server before the app's first loads. A payment is confirmed only through the
 * server's test pay endpoint, by order code for the web page or by nonce for the drop-in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Com.Braintreepayments.Api.Dropin;
using DravoDor.Server;
using Xunit;

namespace DravoDor.Tests
{
    /// <summary>Buying a package, its history and clearing it; scanning a bike, the ride and the ride history.</summary>
    public class PackageAndRideJobs
    {
        /// <summary>
        /// Blocks on each Result, so the call returns only after the server has answered, with the
        /// body as a string.
        /// </summary>
        static string Post(Device d, string path, Dictionary<string, string> form) =>
            new HttpClient().PostAsync(d.Url + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;

        /// <summary>Another phone of the member unlocks a bike (the path RideTrackingTests runs through the app); the ride's orderno.</summary>
        static string Unlock(Device d, string efid, string qr)
        {
            // The JSON is written by hand and left open so both requests can share it. For EF1003
            // and code X the first call sends {"efid":"EF1003","qrcode":"X"}, and the second sends
            // the same with ,"openKey":"K"} added.
            string req = $"{{\"efid\":\"{efid}\",\"qrcode\":\"{qr}\"";
            // The voice call hands out the key that the open call must send back.
            var key = Regex.Match(Post(d, "/api/ride/voice", new() { ["reqdata"] = req + "}" }), "\"openKey\":\"(\\w+)\"").Groups[1].Value;
            return Regex.Match(Post(d, "/api/ride/open", new() { ["reqdata"] = req + $",\"openKey\":\"{key}\"}}" }), "\"orderno\":\"(\\w+)\"").Groups[1].Value;
        }

        /// <summary>The screen once it shows the text: the app goes on working after the phone settles.</summary>

        static Device LogIn(string email, string password, System.Action<Device> before = null)
        {
            var d = new Device();
            // The hook runs on a new phone before Get Started, so server edits and other phones'
            // rides are in place for the app's first loads.
            before?.Invoke(d);
            d.Tap("Get Started");
            d.Tap("Login / Signup");
            d.Type("Please Enter Email", email);
            d.Type("Please Enter Password", password);
            d.Tap("<Login>");
            d.See("Hi!");
            return d;
        }

        /// <summary>From home to the summary of the first package, with no promo code and no insurance.</summary>
        static void ToSummary(Device d)
        {
            // Taps through the first package, the checkbox and both NEXTs without touching the
            // promo code or insurance, ending at the payment choice.
            d.Tap("PURCHASE PACKAGE");
            d.Tap("<NEXT>");
            d.Tap("checkbox");
            d.Tap("<NEXT>");
            d.Tap("<PAYMENT>");
        }

        /// <summary>
        /// Waits for the pay line and takes the link after it, up to the first space.
        /// </summary>
        static string PayLink(Device d) => Regex.Match(d.See("Pay: "), @"Pay: (\S+)").Groups[1].Value;

        [Fact]
        public void APackageBoughtByCardWithPromoCodeAndInsuranceIsShownOnceThePaymentIsMade()
        {
            using (var d = LogIn("aisyah.rahman@mail.example", "aisyah123"))
            {
                d.Tap("PURCHASE PACKAGE");
                d.Tap("7 | Days");
                d.Tap("checkbox [ ]");
                // With the 7-day package chosen and the box ticked, the price shown is RM 28.
                Assert.Contains("RM 28", d.Screen);
                d.Type("Promo Code", "KLRIDES");
                d.Tap("<NEXT>");
                // A wrong code is refused with an alert; a valid code then needs APPLY CODE.
                Assert.Contains("Promo Code not found", d.See("-- Package Promo Code --"));
                d.Run("answer OK");
                d.Type("Promo Code", "KLRIDE");
                d.Tap("<NEXT>");
                d.Tap("<APPLY CODE>");
                d.Tap("checkbox");
                d.Tap("<NEXT>");
                // Insurance requires the emergency contact before Confirm is accepted.
                Assert.Contains("Please enter information required for Insurance package.", d.Tap("<Confirm>"));
                d.Run("answer OK");
                d.Type("Emergency Name", "Rahman Ali");
                d.Type("Emergency Mobile", "0133334444");
                d.Tap("<Confirm>");
                d.Tap("checkbox");
                Assert.Contains("RM 7.5", d.Tap("<NEXT>"));
                d.Tap("<PAYMENT>");
                d.Run("answer Yes");
                d.Run("answer Credit/Debit Card");
                var pay = PayLink(d);
                // The link's order code is marked paid on the server before the app opens the
                // link, so the page ends in success.
                Post(d, "/test/pay", new() { ["ordercode"] = Regex.Match(pay, @"ordercode=(\w+)").Groups[1].Value });
                d.Run("go " + pay);
                d.See("Purchase Successful");
                d.Tap("<OK>");
                Assert.DoesNotContain("PURCHASE PACKAGE", d.See("Active Package:"));
                var order = ServerHost.StoreOf(d.Server).Orders.Single(o => o.Efid == "EF1001");
                // The stored order keeps its package id and insurance amount as strings.
                Assert.Equal(("20", "1.50"), (order.packageId, order.insurance));
            }
        }

        [Fact]
        public void AnUnpaidPaymentPageEndsBackHomeWithNothingBought()
        {
            using (var d = LogIn("aisyah.rahman@mail.example", "aisyah123"))
            {
                ToSummary(d);
                d.Run("answer Yes");
                d.Run("answer FPX (Malaysia Local Bank)");
                // Opening the link with nothing paid returns to Home, which still offers PURCHASE
                // PACKAGE.
                d.Run("go " + PayLink(d));
                Assert.Contains("PURCHASE PACKAGE", d.See("== Home =="));
                Assert.DoesNotContain(ServerHost.StoreOf(d.Server).Orders, o => o.Efid == "EF1001");
            }
        }

        [Fact]
        public void TheCardDropInBuysOnlyWithAPaidNonce()
        {
            // Daniel pays through the drop-in; his pass has ended.
            using (var d = LogIn("daniel.tan@bikeshare.example", "daniel123", x => ServerHost.StoreOf(x.Server).Orders.Single(o => o.Efid == "EF1002").clearstate = "0"))
            {
                // The first try fails because this nonce is unpaid. The test then pays it and the
                // retry buys. The finally clears the static.
                DropInActivity.TestNonce = "nonce-visa-1111";
                try
                {
                    ToSummary(d);
                    d.Run("answer Yes");
                    Assert.Contains("Error Purchasing Package: Payment not confirmed.", d.See("-- Package Purchase --"));
                    d.Run("answer OK");
                    Post(d, "/test/pay", new() { ["nonce"] = "nonce-visa-1111" });
                    d.Tap("<PAYMENT>");
                    d.Run("answer Yes");
                    d.See("Purchase Successful");
                }
                finally
                {
                    DropInActivity.TestNonce = null;
                }
                // Two orders: the one the member had and the new one. The refused attempt stored
                // none.
                Assert.Equal(2, ServerHost.StoreOf(d.Server).Orders.Count(o => o.Efid == "EF1002"));
            }
        }

        [Fact]
        public void ThePackageHistoryShowsThePackageAndItsRidesAndClearingItAllowsANewOne()
        {
            // The hook gives the member a finished ride, a bike unlocked from another phone and
            // then docked, so the history has a ride to open.
            using (var d = LogIn("daniel.tan@bikeshare.example", "daniel123", x => { Unlock(x, "EF1002", "ELNETOR-0107"); ServerHost.Dock("107", "2"); }))
            {
                d.See("Active Package:");
                d.Tap("icon_menu.png");
                // An active package blocks a new purchase.
                Assert.Contains("You have active package.", d.Tap("row: Buy Package"));
                d.Run("answer OK");
                d.Tap("icon_menu.png");
                d.Tap("row: Package History");
                d.Tap("1 YEAR PASS | Active");
                Assert.Matches(@"120.00\s+Purchase Code:\s+PO\d+", d.See("120.00"));
                d.Tap("<View Ride>");
                Assert.Contains("RM0.00", d.See("row:"));
                d.Tap("Cancel");
                d.Tap("<Cancel Package>");
                // After Yes the package is cleared on the server. The list then marks it Expired,
                // and Buy Package offers the package choice again.
                Assert.Contains("Successfully Cleared", d.Run("answer Yes"));
                d.Run("answer OK");
                d.See("1 YEAR PASS | Expired");
                d.Run("back");
                d.Tap("icon_menu.png");
                Assert.Contains("Please Select Your Package", d.Tap("row: Buy Package"));
            }
        }

        [Fact]
        public void AScanRefusesAnUnknownCodeOpensAWebAddressAndSummarisesABike()
        {
            using (var d = LogIn("daniel.tan@bikeshare.example", "daniel123"))
            {
                d.Tap("icon_scan.png");
                d.Run("scan ELNETOR-9999");
                // An unknown bike code gives an error alert, a web address opens in the web view,
                // and a known bike code opens its summary.
                Assert.Contains("Bike Request Error: Unknown bike QR code.", d.See("-- Error --"));
                d.Run("answer OK");
                d.Tap("icon_scan.png");
                d.Run("scan " + d.Url + "/public/ad/1.html");
                d.See("Pick up a bike at KLCC Park");
                d.Tap("Cancel");
                d.Tap("icon_scan.png");
                d.Run("scan ELNETOR-0104");
                Assert.Matches(@"PG00104\s+Unlock Station:\s+Bukit Bintang", d.See("== Bike Summary =="));
                // Another member takes the bike between the summary and CONFIRM, so this unlock is
                // refused as in use.
                Unlock(d, "EF1003", "ELNETOR-0104");   // someone else takes the bike first
                d.Tap("<CONFIRM>");
                Assert.Contains("Error Unlock Bike: This bike is in use.", d.See("-- Unlock Bike --"));
            }
        }

        [Fact]
        public void TheHomePanelShowsTheRideUntilTheBikeIsDocked()
        {
            // The ride starts before login, so the home panel shows it from the first load.
            using (var d = LogIn("mei.ong@elnetor.com", "mei123", x => Unlock(x, "EF1003", "ELNETOR-0105")))
            {
                Assert.Contains("PG105", d.See("Bike No:"));
                Assert.DoesNotContain("icon_scan.png", d.Screen);
                // Docking ends the ride on the server, and See waits until the app refreshes and
                // the scan button returns.
                ServerHost.Dock("105", "1");
                Assert.DoesNotContain("Bike No:", d.See("icon_scan.png"));
            }
        }

        [Fact]
        public void RideHistoryGoesByMonthAndOpensARideWithItsStations()
        {
            using (var d = LogIn("mei.ong@elnetor.com", "mei123", x =>
            {
                // The ride's order number ties the posted positions to this ride.
                var ride = Unlock(x, "EF1003", "ELNETOR-0105");
                // The member's tracking phone posts the ride's positions.
                foreach (var (lat, lng) in new[] { ("3.1466", "101.711"), ("3.15", "101.7125"), ("3.1545", "101.714") })
                    Post(x, "/public/ridelocation", new() { ["efid"] = "EF1003", ["rideid"] = ride, ["lat"] = lat, ["long"] = lng });
                // Docking ends the ride so it appears in the history.
                ServerHost.Dock("105", "1");
            }))
            {
                d.Tap("icon_menu.png");
                d.Tap("row: Ride History");
                var month = d.See("row:");
                d.Tap("<<");
                // The previous month has no rides. >> returns to this month, and a second >>
                // leaves the screen unchanged.
                Assert.DoesNotContain("row:", d.Run("wait 1"));
                d.Tap(">>");
                d.See("row:");
                d.Tap(">>");
                Assert.Equal(month, d.Run("wait 1"));   // not past this month
                d.Tap("RM0.00");
                // The route keeps all three posted points, first to last, and the detail names the
                // start and end stations and the distance.
                Assert.Contains("route: 3 points, 3.1466,101.711 to 3.1545,101.714", d.See("route:"));
                Assert.Matches(@"From:\s+Bukit Bintang\s+To:\s+KLCC Park\s+Distance:\s+0.94", d.Screen);
            }
        }
    }
}
