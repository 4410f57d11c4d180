// Stand-in for the app's backend: its state, held in memory and started from the data file (data.json).
// Also the stand-in for the bike docks: a console line "dock BIKENO STATIONID" (read from standard input, or
// given to HandleConsoleLine by a test) returns a bike to a station, which ends the ride it is on.
using System.Globalization;
using Newtonsoft.Json;

namespace DravoDor.Server;

public class Store
{
    // Ride pricing as the app's Bike Summary page states it: the first 30 minutes free, then RM 1.00 an hour.
    public const string UnitPrice = "1.00", FreeTime = "30";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public readonly DataFile Data;
    public readonly List<PackageOrder> Orders = new();
    public readonly List<Ride> Rides = new();
    public readonly List<Payment> Payments = new();
    public readonly List<Report> Reports = new();
    public readonly List<Photo> Photos = new();
    int seq = 1000;

    public Store(DataFile data)
    {
        Data = data;
        foreach (var b in data.bikes)
            if (b.station != "" && b.lockNo == "") b.lockNo = FreeLock(b.station) ?? "";
        foreach (var m in data.members)
        {
            if (m.regtime == "") m.regtime = Fmt(DateTime.Now);
            if (m.nickname == "") m.nickname = (m.firstName + " " + m.lastname).Trim();
            m.nationalityName = NationalityName(m.nationality);
            // A member of the data file may hold a package from the start: it begins when the server starts.
            if (FindPackage(m.activePackage) is Package p) AddOrder(m, p, false, "1");
        }
    }

    public static Store Load(string path) =>
        new Store(JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(path)) ?? new DataFile());

    // ---- small helpers ----
    public string Next() => (++seq).ToString(Inv);
    public static string Rand(int n) => Guid.NewGuid().ToString("N")[..n];
    public static string Fmt(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    public static string Money(double d) => d.ToString("0.00", Inv);

    /// <summary>Parses a number the app sent: a comma stands for the decimal point when there is no dot
    /// (the app formats with the device culture).</summary>
    public static double Num(string s)
    {
        s = (s ?? "").Trim();
        if (!s.Contains('.')) s = s.Replace(',', '.');
        return double.TryParse(s, NumberStyles.Float, Inv, out var d) ? d : 0;
    }

    public static double Km(double lat1, double lng1, double lat2, double lng2)
    {
        double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
        double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
        return 6371 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }

    // ---- look-ups ----
    public Member MemberByEfid(string efid) => efid == "" ? null : Data.members.FirstOrDefault(m => m.efid == efid);
    public Member MemberByEmail(string email) =>
        Data.members.FirstOrDefault(m => string.Equals(m.email, (email ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
    public Package FindPackage(string id) => string.IsNullOrEmpty(id) ? null : Data.packages.FirstOrDefault(p => p.id == id);
    public Station FindStation(string id) => Data.stations.FirstOrDefault(s => s.StId == (id ?? "").Trim());
    public int Docked(string stId) => Data.bikes.Count(b => b.station == stId);
    public Ride ActiveRide(string efid) => Rides.FirstOrDefault(r => r.Efid == efid && r.End == null);

    /// <summary>A bike by number, as typed: "7", "PG00007" and "00007" are the same bike.</summary>
    public Bike FindBike(string no)
    {
        string n = (no ?? "").Trim().ToUpperInvariant();
        if (n.StartsWith("PG")) n = n[2..];
        n = n.TrimStart('0');
        return Data.bikes.FirstOrDefault(b => b.bikeNo.TrimStart('0') == n);
    }

    public string NationalityName(string id) => Data.nationalities.FirstOrDefault(n => n.id == id)?.country_en ?? "";

    /// <summary>A nationality id from an id or a country name; empty gives the default.</summary>
    public string NationalityId(string v)
    {
        v = (v ?? "").Trim();
        if (v == "") return Data.nDefault;
        return Data.nationalities.FirstOrDefault(n => n.id == v || string.Equals(n.country_en, v, StringComparison.OrdinalIgnoreCase))?.id ?? v;
    }

    /// <summary>The first lock number free at a station, or null when it is full.</summary>
    public string FreeLock(string stId)
    {
        var st = FindStation(stId);
        if (st == null) return null;
        var used = Data.bikes.Where(b => b.station == stId).Select(b => b.lockNo).ToHashSet();
        for (int i = 1; i <= (int)Num(st.capacity); i++)
            if (!used.Contains(i.ToString(Inv))) return i.ToString(Inv);
        return null;
    }

    // ---- packages ----
    /// <summary>The member's active pass, or null; a pass whose end time has passed is marked expired here.</summary>
    public PackageOrder ActiveOrder(Member m)
    {
        foreach (var o in Orders.Where(o => o.Efid == m.efid && o.Type == "1" && o.clearstate == "1"))
            if (DateTime.Parse(o.endtime, Inv) <= DateTime.Now) { o.clearstate = "0"; o.cleartime = o.endtime; }
        return Orders.FirstOrDefault(o => o.Efid == m.efid && o.Type == "1" && o.clearstate == "1");
    }

    public PackageOrder FindOrder(Member m, string idOrNo) =>
        Orders.FirstOrDefault(o => o.Efid == m.efid && idOrNo != "" && (o.id == idOrNo || o.orderno == idOrNo));

    /// <summary>Records a bought pass (type 1, from now for basetime days or years) or a top-up (type 2).</summary>
    public PackageOrder AddOrder(Member m, Package p, bool insure, string payType)
    {
        var now = DateTime.Now;
        int n = (int)Num(p.basetime);
        var end = p.type != "1" ? now : p.basetimeUnit == "2" ? now.AddYears(n) : now.AddDays(n);
        string ins = insure ? p.insurance : "0";
        var o = new PackageOrder
        {
            id = Next(), packageId = p.id, title = p.title, basetime = p.basetime, basetimeUnit = p.basetimeUnit,
            chargeMin = p.chargeMin, auth = p.auth, insurance = ins, rideMoney = p.rideMoney, starttime = Fmt(now),
            endtime = Fmt(end), deposit = p.deposit, tax = p.tax, desc = p.desc, payType = payType,
            payment = Money(Num(p.chargeMin) + Num(p.auth) + Num(ins)), Efid = m.efid, Type = p.type
        };
        o.orderno = (p.type == "1" ? "PO" : "TU") + now.ToString("yyyyMMdd", Inv) + o.id;
        o.poid = o.orderno;
        Orders.Add(o);
        return o;
    }

    // ---- payments (billing stand-in: nothing here is ever paid except through MarkPaid, i.e. /test/pay) ----
    public Payment NewPayment(string kind, string efid, string amount)
    {
        var p = new Payment
        {
            Kind = kind, Efid = efid ?? "", Amount = amount ?? "",
            Code = (kind == "stripe" ? "ord_" : "bt_client_token_") + Rand(16), Token = "tok_" + Rand(16)
        };
        Payments.Add(p);
        return p;
    }

    public Payment FindPayment(string key) =>
        key == "" ? null : Payments.FirstOrDefault(p => p.Code == key || p.Token == key || (p.Nonce != "" && p.Nonce == key));

    /// <summary>Marks a payment paid (only tests call this, through /test/pay). ordercode names a Stripe order
    /// (the clientToken of /api/Stripe/clientToken) or a Braintree client token; a nonce not known yet is what the
    /// Braintree drop-in returned: it pays the newest unpaid Braintree token (of efid, when given).</summary>
    public Payment MarkPaid(string ordercode, string nonce, string efid)
    {
        var p = FindPayment(ordercode != "" ? ordercode : nonce);
        if (p == null && nonce != "")
        {
            p = Payments.LastOrDefault(x => x.Kind == "braintree" && !x.Paid && (efid == "" || x.Efid == efid))
                ?? NewPayment("braintree", efid, "");
            p.Nonce = nonce;
        }
        if (p != null) p.Paid = true;
        return p;
    }

    /// <summary>Uses up a confirmed payment for a buy or recharge: the one the nonce names, or else the member's
    /// oldest paid one not used yet (the app's Stripe path and top-up send a fixed pmNonce).</summary>
    public Payment TakePayment(Member m, string nonce)
    {
        var p = Payments.FirstOrDefault(x => x.Paid && !x.Used && nonce != "" && (x.Nonce == nonce || x.Code == nonce || x.Token == nonce)
                                             && (x.Efid == "" || x.Efid == m.efid))
                ?? Payments.FirstOrDefault(x => x.Paid && !x.Used && x.Efid == m.efid);
        if (p != null) p.Used = true;
        return p;
    }

    // ---- the bike docks stand-in ----
    /// <summary>Returns a bike to a station: it is docked at the first free lock, and the ride it was on ends.</summary>
    public string Dock(string bikeNo, string stationId)
    {
        var bike = FindBike(bikeNo);
        if (bike == null) return $"dock: no bike {bikeNo}";
        var st = FindStation(stationId);
        if (st == null) return $"dock: no station {stationId}";
        if (bike.station == st.StId) return $"dock: bike {bike.bikeNo} is already docked at station {st.StId}";
        string lk = FreeLock(st.StId);
        if (lk == null) return $"dock: station {st.StId} is full";
        bike.station = st.StId;
        bike.lockNo = lk;
        bike.OpenKey = "";
        var ride = Rides.FirstOrDefault(r => r.BikeNo == bike.bikeNo && r.End == null);
        if (ride == null) return $"dock: bike {bike.bikeNo} moved to station {st.StId} lock {lk} (it was on no ride)";

        var end = DateTime.Now;
        int mins = Math.Max(1, (int)Math.Ceiling((end - ride.Start).TotalMinutes));
        int free = int.Parse(FreeTime, Inv);
        double fee = mins <= free ? 0 : Math.Ceiling((mins - free) / 60.0) * Num(UnitPrice);
        ride.End = end;
        ride.EndStation = st.StId; ride.EndName = st.name; ride.EndLock = lk;
        ride.Duration = mins.ToString(Inv);
        ride.Fee = Money(fee);
        var m = MemberByEfid(ride.Efid);
        if (m != null)
        {
            m.totalCount = ((int)Num(m.totalCount) + 1).ToString(Inv);
            m.totalTime = ((int)Num(m.totalTime) + mins).ToString(Inv);
            m.totalMoney = Money(Num(m.totalMoney) + fee);
            m.totalKm = (Num(m.totalKm) + Distance(ride)).ToString("0.0", Inv);
        }
        return $"dock: bike {bike.bikeNo} returned to station {st.StId} lock {lk}; ride {ride.OrderNo} ended after {mins} min, fee RM{ride.Fee}";
    }

    public static double Distance(Ride r)
    {
        double km = 0;
        for (int i = 1; i < r.Route.Count; i++) km += Km(r.Route[i - 1][0], r.Route[i - 1][1], r.Route[i][0], r.Route[i][1]);
        return km;
    }

    /// <summary>One line of the server's console: "dock BIKENO STATIONID", "bikes" or "help".</summary>
    public string HandleConsoleLine(string line)
    {
        var w = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        lock (this)
        {
            switch (w[0].ToLowerInvariant())
            {
                case "dock" when w.Length == 3:
                    return Dock(w[1], w[2]);
                case "bikes":
                    return string.Join(Environment.NewLine, Data.bikes.Select(b => $"bike {b.bikeNo} qr {b.qrcode} " +
                        (b.station == "" ? "out on a ride" : $"at station {b.station} lock {b.lockNo}")));
                default:
                    return "commands: dock BIKENO STATIONID | bikes";
            }
        }
    }
}
