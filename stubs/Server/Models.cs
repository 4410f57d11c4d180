// Stand-in for the app's backend: the records it keeps in memory, read from the data file at start.
// Field names and casing follow the app's model classes (DravoDor/src Models/, UI/Models/, ...Info.cs),
// so a record serialises straight into a reply; every scalar the app reads is a string.
using Newtonsoft.Json;

namespace DravoDor.Server;

/// <summary>The data file (data.json): the sample data the server starts from.</summary>
public class DataFile
{
    public List<Nationality> nationalities = new();
    public string nDefault = "4939";
    public List<Station> stations = new();
    public List<Bike> bikes = new();
    public List<Address> addresses = new();
    public List<LinkPrivilege> linkPrivileges = new();
    public List<Package> packages = new();
    public List<PromoCode> promoCodes = new();
    public List<Ad> ads = new();
    public List<Member> members = new();
}

public class Nationality { public string id = "", country_en = ""; }

/// <summary>StationDetail without availbike, which is counted from the bikes docked there.
/// volt is the station status: the Android renderer shows a station below 1.17 as under maintenance.</summary>
public class Station { public string StId = "", name = "", lat = "0", lng = "0", capacity = "0", volt = "1.20"; }

/// <summary>A bike: station is the StId it is docked at, "" while it is out on a ride.</summary>
public class Bike
{
    public string bikeNo = "", qrcode = "", station = "", lockNo = "";
    [JsonIgnore] public string OpenKey = "";
}

/// <summary>A known address, for the geocoding stand-in (Google's address_components types).</summary>
public class Address
{
    public double lat, lng;
    public string street_number = "", route = "", locality = "", postal_code = "", country = "";
}

public class LinkPrivilege { public string id = "", name = "", address = "", promotion = "", latitude = "", longitude = "", website = "", logo = ""; }

/// <summary>A package of the catalogue (PackageDetail fields). type "1" = pass, "2" = link credit top-up;
/// listed "0" = reachable only through a promo code. basetimeUnit "1" = days, "2" = years.</summary>
public class Package
{
    public string id = "", title = "", basetime = "1", basetimeUnit = "1", chargeMin = "0.00", auth = "0.00",
        insurance = "0", rideMoney = "0.00", deposit = "0.00", tax = "0.00", desc = "", payType = "1", state = "1",
        type = "1", listed = "1";
}

public class PromoCode { public string code = "", packageId = ""; }

public class Ad { public string id = "", name = "", description = "", imageurl = "", url = "", action = ""; }

/// <summary>A member: the MemberDetail fields, plus password and activePackage (a package id the member
/// holds from the start), which are never sent.</summary>
public class Member
{
    public string efid = "", email = "", mobile = "", sex = "0", firstName = "", lastname = "", customerId = "",
        avatar = "", nickname = "", regtime = "", state = "1", nationality = "", nationalityName = "", emName = "",
        emMobile = "", certType = "0", certNo = "", birth = "", account = "0.00", totalCount = "0", totalTime = "0",
        totalKm = "0.0", totalRecharge = "0.00", totalMoney = "0.00", deposit = "0.00", lcb = "0", tb = "0",
        payment_gateway = "1", stripe_customerId = "", poid = "", familyplan = "0", enableLinkCredit = "0";
    public string password = "", activePackage = "";
    [JsonIgnore] public string ResetCode = "", PushToken = "";
}

/// <summary>A bought package or a top-up (PackageDetail fields); clearstate "1" = active, "0" = expired or cleared.</summary>
public class PackageOrder
{
    public string id = "", poid = "", packageId = "", orderno = "", title = "", basetime = "", basetimeUnit = "",
        chargeMin = "", auth = "", insurance = "0", rideMoney = "", starttime = "", endtime = "", deposit = "0.00",
        state = "1", tax = "0.00", clearstate = "1", cleartime = "", payment = "", desc = "", payType = "1";
    [JsonIgnore] public string Efid = "", Type = "1";
}

/// <summary>A ride: open while EndTime is null. Its orderno is also the tracking id of /public/newride.</summary>
public class Ride
{
    public string Id = "", OrderNo = "", Efid = "", BikeNo = "", QrCode = "", Poid = "", PoidNo = "";
    public string StartStation = "", StartName = "", StartLock = "", EndStation = "", EndName = "", EndLock = "";
    public DateTime Start;
    public DateTime? End, TrackStart, TrackEnd;
    public string Fee = "0.00", Duration = "0";
    public List<double[]> Route = new();
}

/// <summary>A payment: Code is the order code (Stripe clientToken / Braintree clientToken), Token the tokenId
/// that checkPaymentStatus asks about, Nonce a Braintree nonce. Only /test/pay sets Paid.</summary>
public class Payment
{
    public string Kind = "", Code = "", Token = "", Efid = "", Amount = "", Nonce = "";
    public bool Paid, Used;
}

public class Report
{
    public string id = "", efid = "", email = "", mobile = "", location = "", lat = "", @long = "", bike = "",
        title = "", description = "", imageURL = "", time = "";
}

public class Photo { public string Id = "", Efid = "", ContentType = ""; public byte[] Bytes = Array.Empty<byte>(); }
