// Stand-in for the app's backend: the "envelope A" paths (/api/..., /website/ride/StationList). Each is a POST,
// form-urlencoded, whose field reqdata is a JSON string; the reply is HTTP 200 with {code, msg, debugmsg, resdata},
// code "0" meaning success. Routes match the path only, without regard to case (the app spells some differently).
// Billing stand-in: the Braintree and Stripe tokens are real records, but nothing is ever charged; a payment is
// paid only through /test/pay (PublicApi.cs), and buy/recharge refuse without one.
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DravoDor.Server;

/// <summary>The fields of a request: query, form fields and the keys of reqdata, looked up without regard to case
/// (so the app's "firtName"/"firtname" and "lastName"/"lastname" meet).</summary>
public class Req
{
    readonly Dictionary<string, string> v = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<(string Name, byte[] Bytes)> Files = new();
    public string this[string k] => v.TryGetValue(k, out var s) ? s ?? "" : "";

    /// <summary>The value of the first of the keys that is present.</summary>
    public string Get(params string[] keys)
    {
        foreach (var k in keys) if (v.TryGetValue(k, out var s)) return s ?? "";
        return "";
    }

    public static async Task<Req> Read(HttpRequest rq)
    {
        var r = new Req();
        foreach (var q in rq.Query) r.v[q.Key] = q.Value.ToString();
        if (rq.HasFormContentType)
        {
            var f = await rq.ReadFormAsync();
            foreach (var kv in f) r.v[kv.Key] = kv.Value.ToString();
            foreach (var file in f.Files)
            {
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                r.Files.Add((file.Name, ms.ToArray()));
            }
        }
        if (r.v.TryGetValue("reqdata", out var rd)) r.AddReqdata(rd);
        return r;
    }

    /// <summary>reqdata is JSON; one that does not parse gives no fields, as a JSON server would take none of it.</summary>
    void AddReqdata(string s)
    {
        try
        {
            foreach (var p in JObject.Parse(s).Properties())
                v[p.Name] = p.Value is JValue jv ? Convert.ToString(jv.Value, CultureInfo.InvariantCulture) ?? "" : p.Value.ToString(Formatting.None);
        }
        catch (JsonException) { }
    }
}

public static class Api
{
    public static object A(string code, string msg, object resdata = null) => new { code, msg, debugmsg = "", resdata };

    public static IResult Json(object o) => Results.Content(JsonConvert.SerializeObject(o), "application/json; charset=utf-8");

    /// <summary>Maps a route whose handler runs under the store's lock; an object reply is sent as JSON.</summary>
    public static void On(WebApplication app, Store s, string verb, string path, Func<Req, HttpRequest, object> f) =>
        app.MapMethods(path, new[] { verb }, async (HttpRequest rq) =>
        {
            var r = await Req.Read(rq);
            lock (s)
            {
                var o = f(r, rq);
                return o as IResult ?? Json(o);
            }
        });

    // ---- reply shapes ----
    /// <summary>LoginDetail / SignupDetail.</summary>
    static object Login(Store s, Member m) =>
        new { m.efid, m.email, m.mobile, m.sex, m.firstName, m.lastname, m.customerId, poid = s.ActiveOrder(m)?.orderno ?? "" };

    /// <summary>MemberDetail: the member less its password.</summary>
    static JObject Profile(Store s, Member m)
    {
        var j = JObject.FromObject(m);
        j.Remove("password");
        j.Remove("activePackage");
        j["nationalityName"] = s.NationalityName(m.nationality);
        j["poid"] = s.ActiveOrder(m)?.orderno ?? "";
        return j;
    }

    static object Page<T>(IEnumerable<T> items)
    {
        var l = items.ToList();
        return new { total = l.Count.ToString(CultureInfo.InvariantCulture), page = "1", list = l };
    }

    /// <summary>MyRideDetail of an ended ride.</summary>
    static object History(Ride r) => new
    {
        efid = r.Efid, citycode = "", shedid = r.StartStation, shedname = r.StartName, lockno = r.StartLock,
        rshedid = r.EndStation, rshedname = r.EndName, rlockno = r.EndLock, bikeno = r.BikeNo, ltime = Store.Fmt(r.Start),
        rtime = Store.Fmt(r.End.Value), fee = r.Fee, duration = r.Duration, poid = r.Poid, orderno = r.OrderNo, type = "1"
    };

    static object Rides(IEnumerable<Ride> rides) => Page(rides.Where(x => x.End != null).OrderByDescending(x => x.Start).Select(History));

    static object Purchase(PackageOrder o) => new
    {
        orderId = o.id, orderNo = o.orderno, o.deposit, o.basetime, o.basetimeUnit, o.chargeMin, o.insurance,
        recharge = o.Type == "2" ? o.rideMoney : "0.00", o.payType, o.state, type = o.Type, totalMoney = o.payment
    };

    /// <summary>Why the member may not take the bike behind a QR code, or null.</summary>
    static object CannotRide(Store s, Member m, string qr, out Bike bike)
    {
        bike = s.Data.bikes.FirstOrDefault(b => b.qrcode == qr.Trim());
        if (s.ActiveOrder(m) == null) return A("2", "You have no active package. Please buy a package first.");
        if (s.ActiveRide(m.efid) != null) return A("3", "You already have a ride in progress.");
        if (bike == null) return A("4", "Unknown bike QR code.");
        if (bike.station == "") return A("5", "This bike is in use.");
        return null;
    }

    public static void Map(WebApplication app, Store s)
    {
        void P(string path, Func<Req, object> f) => On(app, s, "POST", path, (r, _) => f(r));
        void M(string path, Func<Member, Req, object> f) =>
            P(path, r => s.MemberByEfid(r["efid"]) is Member m ? f(m, r) : A("100", "Member not found. Please log in again."));

        // ---- account ----
        P("/api/member/login", r =>
        {
            var m = s.MemberByEmail(r["email"]);
            string pw = r["password"];
            if (m == null || pw == "" || (pw != m.password && pw != m.ResetCode)) return A("1", "Invalid e-mail or password.");
            if (pw == m.ResetCode) { m.password = pw; m.ResetCode = ""; }   // the mailed code becomes the password
            return A("0", "", Login(s, m));
        });

        // Sign-up (for the SignupViewModel to come): reqdata firstName, lastName, email, password, mobile,
        // nationality (an id or a country name), certType, certNo; reply SignupInfo.
        P("/api/member/register", r =>
        {
            string email = r["email"].Trim(), first = r.Get("firstName", "firtName").Trim(), last = r["lastName"].Trim();
            if (first == "" || last == "" || email == "" || r["password"] == "" || r["mobile"].Trim() == "")
                return A("1", "Please fill up all the fields.");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return A("1", "Please enter a valid e-mail address.");
            if (s.MemberByEmail(email) != null) return A("2", "This e-mail is already registered.");
            string id = s.Next(), nat = s.NationalityId(r["nationality"]);
            while (s.MemberByEfid("EF" + id) != null) id = s.Next();
            var m = new Member
            {
                efid = "EF" + id, customerId = "BT" + id, email = email, password = r["password"], firstName = first,
                lastname = last, nickname = first + " " + last, mobile = r["mobile"].Trim(), sex = "", nationality = nat,
                nationalityName = s.NationalityName(nat), certType = r["certType"] != "" ? r["certType"] : nat == s.Data.nDefault ? "1" : "2",
                certNo = r.Get("certNo", "identification").Trim(), regtime = Store.Fmt(DateTime.Now)
            };   // new members pay through the Stripe web pages (payment_gateway "1")
            s.Data.members.Add(m);
            return A("0", "Registered", Login(s, m));
        });

        M("/api/member/profile", (m, r) => A("0", "", Profile(s, m)));

        P("/api/member/sendResetPwdCodeEmail", r =>
        {
            var m = s.MemberByEmail(r["email"]);
            if (m == null) return A("1", "This e-mail is not registered.");
            m.ResetCode = Random.Shared.Next(100000, 1000000).ToString(CultureInfo.InvariantCulture);
            // E-mail stand-in: the mail is printed on the console.
            Console.WriteLine($"[mail] to {m.email}: your ElneTor password reset code is {m.ResetCode} (log in with it as your password)");
            return A("0", "A reset code was sent to " + m.email);
        });

        M("/api/member/changePwd", (m, r) =>
        {
            string cur = r["password"];
            if (cur == "" || (cur != m.password && cur != m.ResetCode)) return A("1", "Current password is incorrect.");
            if (r["newPassword"] == "") return A("1", "Please enter a new password.");
            m.password = r["newPassword"];
            m.ResetCode = "";
            return A("0", "Password changed");
        });

        // Three callers send different key sets: a key that is missing or empty leaves its field unchanged.
        M("/api/member/editProfile", (m, r) =>
        {
            static void Set(ref string field, string value) { if (value.Trim() != "") field = value.Trim(); }
            Set(ref m.firstName, r.Get("firtName", "firstName"));
            Set(ref m.lastname, r["lastName"]);
            Set(ref m.nickname, r["nickname"]);
            Set(ref m.mobile, r["mobile"]);
            Set(ref m.certType, r["certType"]);
            Set(ref m.certNo, r["certNo"]);
            Set(ref m.emName, r["emName"]);
            Set(ref m.emMobile, r["emMobile"]);
            // The profile reads sex "0" as Male and anything else as Female; Edit Profile sends "2" Male, "1" Female.
            Set(ref m.sex, r["sex"] == "2" ? "0" : r["sex"]);
            if (r["nationality"].Trim() != "")
            {
                m.nationality = s.NationalityId(r["nationality"]);
                m.nationalityName = s.NationalityName(m.nationality);
            }
            var b = r["birth"].Split('-');   // "1985-3-7" from the date pickers is stored as 1985-03-07
            if (b.Length == 3 && int.TryParse(b[0], out int y) && int.TryParse(b[1], out int mo) && int.TryParse(b[2], out int d))
                m.birth = $"{y:0000}-{mo:00}-{d:00}";
            return A("0", "Profile updated", Login(s, m));
        });

        P("/api/common/nationality", r => A("0", "", new { country = s.Data.nationalities, nDefault = s.Data.nDefault }));

        // Family plan: the owner's familyplan is "-1", each member's is the owner's efid, "0" is none.
        object Family(Member m)
        {
            string owner = m.familyplan == "-1" ? m.efid : m.familyplan is "0" or "" ? null : m.familyplan;
            var list = s.Data.members.Where(x => owner != null && x != m && (x.efid == owner || x.familyplan == owner));
            return Page(list.Select(x => Profile(s, x)));
        }
        M("/api/member/familyPlan", (m, r) => A("0", "", Family(m)));
        M("/api/member/AddFamilyMember", (m, r) =>
        {
            var f = s.MemberByEmail(r["familymemberemail"]);
            if (f == null) return A("1", "No member has this e-mail.");
            if (f == m) return A("1", "You cannot add yourself.");
            if (m.familyplan is not ("0" or "" or "-1")) return A("1", "You are under another member's family plan.");
            if (f.familyplan is not ("0" or "")) return A("1", "This member is already in a family plan.");
            m.familyplan = "-1";
            f.familyplan = m.efid;
            return A("0", "Family member added", Family(m));
        });

        // ---- packages ----
        // No active package is code "0" with an empty orderno (the home screen needs a resdata object).
        M("/api/member/hasActivePackageDetail", (m, r) => A("0", "", (object)s.ActiveOrder(m) ?? new { orderno = "" }));
        M("/api/member/packageList", (m, r) =>
        {
            s.ActiveOrder(m);
            return A("0", "", Page(s.Orders.Where(o => o.Efid == m.efid && o.Type == "1").Reverse()));
        });
        M("/api/member/rechargeList", (m, r) => A("0", "", Page(s.Orders.Where(o => o.Efid == m.efid && o.Type == "2").Reverse())));
        M("/api/member/packageDetail", (m, r) =>
        {
            s.ActiveOrder(m);
            return s.FindOrder(m, r["poid"]) is PackageOrder o ? A("0", "", o) : A("1", "Package not found.");
        });

        P("/api/package/list", r =>
        {
            string type = r["type"] == "" ? "1" : r["type"];
            return A("0", "", s.Data.packages.Where(p => p.listed == "1" && p.type == type).ToList());
        });
        P("/api/Package/info", r =>
            s.FindPackage(r["packageId"]) is Package p ? A("0", "", new[] { p }) : A("1", "Package not found.", Array.Empty<object>()));
        P("/api/Package/checkPromoCode", r =>
        {
            var pc = s.Data.promoCodes.FirstOrDefault(c => string.Equals(c.code, r["promoCode"].Trim(), StringComparison.OrdinalIgnoreCase));
            return pc == null ? A("1", "Promo Code not found") : A("0", "", new { PackageId = pc.packageId });
        });

        // A purchase needs a confirmed payment (useelneTorCredit is not taken as one).
        M("/api/package/buy", (m, r) =>
        {
            var p = s.FindPackage(r["packageId"]);
            if (p == null || p.type != "1") return A("1", "Package not found.");
            if (s.ActiveOrder(m) != null) return A("2", "You already have an active package.");
            if (s.TakePayment(m, r["pmNonce"]) == null) return A("3", "Payment not confirmed. Nothing was charged.");
            var o = s.AddOrder(m, p, r["insure"].Equals("yes", StringComparison.OrdinalIgnoreCase) && Store.Num(p.insurance) > 0, "1");
            return A("0", "Package purchased", Purchase(o));
        });
        M("/api/package/recharge", (m, r) =>
        {
            var p = s.FindPackage(r["packageId"]);
            if (p == null || p.type != "2") return A("1", "Top-up package not found.");
            if (s.TakePayment(m, r["pmNonce"]) == null) return A("3", "Payment not confirmed. Nothing was charged.");
            var o = s.AddOrder(m, p, false, "1");
            m.account = Store.Money(Store.Num(m.account) + Store.Num(p.rideMoney));
            m.totalRecharge = Store.Money(Store.Num(m.totalRecharge) + Store.Num(p.chargeMin));
            return A("0", "Link credit topped up", Purchase(o));
        });
        M("/api/package/clear", (m, r) =>
        {
            s.ActiveOrder(m);
            var o = s.FindOrder(m, r["packageOrderId"]);
            if (o == null || o.Type != "1") return A("1", "Package not found.");
            if (o.clearstate == "0") return A("2", "Package has already ended.");
            if (s.ActiveRide(m.efid) != null) return A("3", "Please return the bike first.");
            o.clearstate = "0";
            o.cleartime = Store.Fmt(DateTime.Now);
            return A("0", "Package cleared");
        });

        // ---- billing stand-in ----
        P("/api/Braintree/clientToken", r =>
        {
            var m = s.Data.members.FirstOrDefault(x => r["customerId"] != "" && x.customerId == r["customerId"]) ?? s.MemberByEfid(r["efid"]);
            var pay = s.NewPayment("braintree", m?.efid, "");
            return A("0", "", new { clientToken = pay.Code, tokenId = pay.Token });
        });
        M("/api/Stripe/createCustomer", (m, r) =>
        {
            if (m.stripe_customerId == "") m.stripe_customerId = "cus_" + Store.Rand(14);
            return A("0", "", new { clientToken = m.stripe_customerId, tokenId = "" });
        });
        M("/api/Stripe/clientToken", (m, r) =>
        {
            var pay = s.NewPayment("stripe", m.efid, r["amount"]);
            return A("0", "", new { clientToken = pay.Code, tokenId = pay.Token });
        });
        // Always code "0" (the app takes any other code as paid); the status is "succeeded" only once /test/pay ran.
        P("/api/Stripe/checkPaymentStatus", r =>
            A("0", "", new { status = s.FindPayment(r["token"]) is { Paid: true } ? "succeeded" : "requires_payment_method" }));

        // ---- stations and rides ----
        P("/website/ride/StationList", r => A("0", "", s.Data.stations.Select(st => new
        {
            st.StId, st.name, st.lng, st.lat, st.capacity, availbike = s.Docked(st.StId).ToString(CultureInfo.InvariantCulture), st.volt
        }).ToList()));

        M("/api/ride/voice", (m, r) =>
        {
            if (CannotRide(s, m, r["qrcode"], out var bike) is object no) return no;
            bike.OpenKey = Store.Rand(8);
            return A("0", "", new
            {
                bike.qrcode, stationName = s.FindStation(bike.station)?.name ?? "", bike.lockNo, bike.bikeNo,
                unitPrice = Store.UnitPrice, freeTime = Store.FreeTime,
                timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture), openKey = bike.OpenKey
            });
        });

        // Unlock: the bike leaves its dock and the ride stays open until the dock stand-in returns the bike.
        M("/api/ride/open", (m, r) =>
        {
            if (CannotRide(s, m, r["qrcode"], out var bike) is object no) return no;
            if (bike.OpenKey == "" || r["openKey"] != bike.OpenKey) return A("6", "Unlock key not valid. Please scan the bike again.");
            var o = s.ActiveOrder(m);
            var ride = new Ride
            {
                Id = s.Next(), Efid = m.efid, BikeNo = bike.bikeNo, QrCode = bike.qrcode, Poid = o.id, PoidNo = o.orderno,
                StartStation = bike.station, StartName = s.FindStation(bike.station)?.name ?? "", StartLock = bike.lockNo, Start = DateTime.Now
            };
            ride.OrderNo = "RD" + ride.Start.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ride.Id;
            string key = bike.OpenKey;
            bike.station = bike.lockNo = bike.OpenKey = "";
            s.Rides.Add(ride);
            Console.WriteLine($"[dock] bike {bike.bikeNo} unlocked at station {ride.StartStation} by {m.email} (ride {ride.OrderNo}); type \"dock {bike.bikeNo} STATIONID\" to return it");
            return A("0", "Bike unlocked", new { openkey = key, rideid = ride.Id, orderno = ride.OrderNo });
        });

        // An open ride is code "0"; none is code "1" (the app needs HTTP 200 with a code other than "0").
        M("/api/member/hasActiveRide", (m, r) => s.ActiveRide(m.efid) is Ride x
            ? A("0", "", new { c_id = x.Id, c_orderno = x.OrderNo, c_efid = x.Efid, c_opentime = Store.Fmt(x.Start), c_type = "1", c_bikeno = x.BikeNo, c_qrcode = x.QrCode })
            : A("1", "No active ride"));

        M("/api/member/rideList", (m, r) =>
            A("0", "", Rides(s.Rides.Where(x => x.Efid == m.efid && x.Start.ToString("yyyyMM", CultureInfo.InvariantCulture) == r["ym"].Trim()))));
        M("/api/member/packageRidelist", (m, r) =>
        {
            var o = s.FindOrder(m, r["poid"]);
            return A("0", "", Rides(s.Rides.Where(x => x.Efid == m.efid && o != null && x.Poid == o.id)));
        });
    }
}
