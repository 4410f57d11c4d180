/*
 * Keeps the app's user, location and ride state in the cross-platform settings store, and talks to
 * the backend about push tokens and rides. Each stored property reads its value from the store on
 * every get, falling back to a per-property default, and writes straight back on set, so setting
 * values are not held in fields of the object. The shared instance is reached through Current, and
 * Clear wipes the store and swaps in a fresh instance. The ride methods form a loop: CreateNewRide
 * stores the backend's ride id and starts location services. Given a position, CheckRideStatus
 * asks whether a ride is still active, then either forwards close moves through
 * PushLocationToServer or calls CompleteRide, which stops the services.
 */
namespace DravoDor.Helper
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    using Plugin.Settings.Abstractions;
    using Plugin.Settings;
    using System.Net.Http;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using DravoDor.Models;
    using DravoDor.UI.Models;
    using Xamarin.Forms;
    using DravoDor.UI.Interface;
    using FormsToolkit;
    using Xamarin.Essentials;


    /// <summary>
    /// Implements INotifyPropertyChanged so views can bind to Current; only setters that call
    /// OnPropertyChanged notify, and BackPressed and BackPressed_Tick do not.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Current; null until first use and reassigned by Clear.
        /// </summary>
        static Settings settings = null;
        /// <summary>
        /// Every getter and setter goes through this store, fetched from CrossSettings.Current on
        /// each access, so values outlive the app process and are shared by all Settings instances.
        /// </summary>
        private static ISettings AppSettings => CrossSettings.Current;

        /// <summary>
        /// Wipes every stored key, so afterwards each property returns its default; for example
        /// EFID reads as empty, and the server calls that check it are skipped.
        /// </summary>
        public static void Clear()
        {
            CrossSettings.Current.Clear();

            // Replaces the shared instance, so handlers attached to the old instance's
            // PropertyChanged no longer hear changes made through Current, and the countries
            // collection starts empty again.
            settings = new Settings();
        }

        /// <summary>
        /// Creates the shared instance on first access and returns that same one until Clear
        /// replaces it.
        /// </summary>
        public static Settings Current => settings ?? (settings = new Settings());

        /// <summary>
        /// The backend's address, which every server call and web page of the app starts with.
        /// Static, so Clear at logout keeps it.
        /// </summary>
        public static string ServerUrl { get; set; } = "http://127.0.0.1:5080";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter's plain
        /// OnPropertyChanged() reports, for example, "Poscode".
        /// </summary>
        private void OnPropertyChanged([global::System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region Setting Constants

        /// <summary>
        /// Each key constant is the name the value is saved under in the platform store; renaming
        /// one makes values already saved under the old name unreachable.
        /// </summary>
        private const string mBackPressed_key = "backpressed_key";
        private readonly bool BackPressedDefault = false;

        /// <summary>
        /// Stored and read without raising PropertyChanged, unlike the properties further down.
        /// </summary>
        public bool BackPressed
        {
            get => AppSettings.GetValueOrDefault(mBackPressed_key, BackPressedDefault);
            set { AppSettings.AddOrUpdateValue(mBackPressed_key, value); }
        }

        /// <summary>
        /// Kept as a string, reading "0" when nothing has been stored; its setter raises no
        /// PropertyChanged either.
        /// </summary>
        private const string mBackPressed_Tick_key = "backpress_tick_key";
        private readonly string BackPressed_TickDefault = "0";

        public string BackPressed_Tick
        {
            get => AppSettings.GetValueOrDefault(mBackPressed_Tick_key, BackPressed_TickDefault);
            set { AppSettings.AddOrUpdateValue(mBackPressed_Tick_key, value); }
        }

        private const string PoscodeKey = "Poscode_key";
        private readonly string PoscodeDefault = "";

        public string Poscode
        {
            get { return AppSettings.GetValueOrDefault<string>(PoscodeKey, PoscodeDefault); }
            // Raises PropertyChanged only when AddOrUpdateValue returns true; every setter from
            // here down follows this pattern.
            set { if (AppSettings.AddOrUpdateValue<string>(PoscodeKey, value)) OnPropertyChanged(); }
        }

        private const string LongitudeKey = "longitude_key";
        private readonly double LongitudeDefault = 0.0;

        /// <summary>
        /// Both coordinates read as 0.0 until a value has been stored.
        /// </summary>
        public double Longitude
        {
            get { return AppSettings.GetValueOrDefault<double>(LongitudeKey, LongitudeDefault); }
            set { if (AppSettings.AddOrUpdateValue<double>(LongitudeKey, value)) OnPropertyChanged(); }
        }

        private const string LatitudeKey = "latitude_key";
        private readonly double LatitudeDefault = 0.0;

        public double Latitude
        {
            get { return AppSettings.GetValueOrDefault<double>(LatitudeKey, LatitudeDefault); }
            set { if (AppSettings.AddOrUpdateValue<double>(LatitudeKey, value)) OnPropertyChanged(); }
        }

        private const string AddressKey = "address_key";
        private readonly string AddressDefault = "";

        public string CurrentAddress
        {
            get { return AppSettings.GetValueOrDefault<string>(AddressKey, AddressDefault); }
            set { if (AppSettings.AddOrUpdateValue<string>(AddressKey, value)) OnPropertyChanged(); }
        }

        private const string FullAddressKey = "fulladdress_key";
        private readonly string FullAddressDefault = "";


        public string CurrentFullAddress
        {
            get { return AppSettings.GetValueOrDefault<string>(FullAddressKey, FullAddressDefault); }
            set { if (AppSettings.AddOrUpdateValue<string>(FullAddressKey, value)) OnPropertyChanged(); }
        }

        /// <summary>
        /// Holds a DateTime as a string, written with ToString and read back with DateTime.Parse.
        /// </summary>
        private const string LastSyncLocationKey = "last_syncaddress";
        /// <summary>
        /// Static, so it is computed once, when the class is first used: a never-set
        /// LastSyncLocation reads as thirty days before that moment and keeps that value for the
        /// rest of the process, even as the clock moves on.
        /// </summary>
        private static readonly string LastSyncLocationDefault = DateTime.Now.AddDays(-30).ToString();



        public DateTime LastSyncLocation
        {
            get
            {
                // A key that was never written yields the static default string, which came from
                // the same ToString call, so it parses back.
                string lastSync = AppSettings.GetValueOrDefault<string>(LastSyncLocationKey, LastSyncLocationDefault);

                // The stored text must parse as a date, or this getter throws FormatException.
                return DateTime.Parse(lastSync);
            }
            set
            {
                // ToString uses the current culture, the same culture DateTime.Parse reads with in
                // the getter.
                string lastSync = value.ToString();
                if (AppSettings.AddOrUpdateValue<string>(LastSyncLocationKey, lastSync)) OnPropertyChanged();
            }
        }

        #endregion

        #region My Profile Constants


        /// <summary>
        /// Flags that profile data has been fetched; false until set, and false again after Clear.
        /// </summary>
        private const string RetrievedMyProfileKey = "RetrievedMyProfile_key";
        private readonly bool RetrievedMyProfileDefault = false;

        public bool RetrievedMyProfile
        {
            get { return AppSettings.GetValueOrDefault<bool>(RetrievedMyProfileKey, RetrievedMyProfileDefault); }
            set { if (AppSettings.AddOrUpdateValue<bool>(RetrievedMyProfileKey, value)) OnPropertyChanged(); }
        }

        /// <summary>
        /// An empty EFID makes four of the network methods below skip their requests, and EFID
        /// stays empty until something stores one.
        /// </summary>
        private const string EFIDKey = "EFID_key";
        private readonly string EFIDDefault = string.Empty;
        private const string POIDKey = "POID_key";
        private readonly string POIDDefault = string.Empty;
        private const string TutorialDismissKey = "Tutorial_key";
        private readonly bool TutorialDismissDefault = false;
        private const string PackageTutorialDismissKey = "PackageTutorial_key";
        private readonly bool PackageTutorialDismissDefault = false;

        private const string EmailKey = "email_key";
        private readonly string EmailDefault = string.Empty;

        public string EFID
        {
            get => AppSettings.GetValueOrDefault(EFIDKey, EFIDDefault);
            set { if (AppSettings.AddOrUpdateValue(EFIDKey, value)) OnPropertyChanged(); }
        }

        public string Poid
        {
            get => AppSettings.GetValueOrDefault(POIDKey, POIDDefault);
            set { if (AppSettings.AddOrUpdateValue(POIDKey, value)) OnPropertyChanged(); }
        }

        /// <summary>
        /// TutorialDismiss and PackageTutorialDismiss start false and go back to false after Clear.
        /// </summary>
        public bool TutorialDismiss
        {
            get => AppSettings.GetValueOrDefault(TutorialDismissKey, TutorialDismissDefault);
            set { if (AppSettings.AddOrUpdateValue(TutorialDismissKey, value)) OnPropertyChanged(); }
        }

        public bool PackageTutorialDismiss
        {
            get => AppSettings.GetValueOrDefault(PackageTutorialDismissKey, PackageTutorialDismissDefault);
            set { if (AppSettings.AddOrUpdateValue(PackageTutorialDismissKey, value)) OnPropertyChanged(); }
        }

        public string Email
        {
            get => AppSettings.GetValueOrDefault(EmailKey, EmailDefault);
            set { if (AppSettings.AddOrUpdateValue(EmailKey, value)) OnPropertyChanged(); }
        }


        /// <summary>
        /// The profile, account and ride fields below are all kept as strings, even those named as
        /// totals, and each defaults to empty; the store keeps whatever text the caller writes.
        /// </summary>
        private const string CustomerIDKey = "CustomerID_key";
        private readonly string CustomerIDDefault = string.Empty;
        private const string StripeCustomerIDKey = "StripeCustomerID_key";
        private readonly string StripeCustomerIDDefault = string.Empty;
        private const string PaymentGatewayKey = "PaymentGateway_key";
        private readonly string PaymentGatewayDefault = string.Empty;
        private const string FirstNameKey = "FirstName_key";
        private readonly string FirstNameDefault = string.Empty;
        private const string LastNameKey = "LastName_key";
        private readonly string LastNameDefault = string.Empty;
        private const string NickNameKey = "NickName_key";
        private readonly string NickNameDefault = string.Empty;
        private const string SexKey = "Sex_key";
        private readonly string SexDefault = string.Empty;
        private const string DOBKey = "DOB_key";
        private readonly string DOBDefault = string.Empty;
        private const string NationalityKey = "Nationality_key";
        private readonly string NationalityDefault = string.Empty;
        private const string NationalityNameKey = "CNationalityName_key";
        private readonly string NationalityNameDefault = string.Empty;
        private const string RegTimeKey = "RegTime_key";
        private readonly string RegTimeDefault = string.Empty;
        private const string AvatarKey = "Avatar_key";
        private readonly string AvatarDefault = string.Empty;
        private const string MobileKey = "Mobile_key";
        private readonly string MobileDefault = string.Empty;
        private const string CertTypeKey = "CertType_key";
        private readonly string CertTypeDefault = string.Empty;
        private const string CertNoKey = "CertNo_key";
        private readonly string CertNoDefault = string.Empty;
        private const string EmNameKey = "EmName_key";
        private readonly string EmNameDefault = string.Empty;
        private const string EmMobileKey = "EmMobile_key";
        private readonly string EmMobileDefault = string.Empty;

        private const string TotalCountKey = "TotalCount_key";
        private readonly string TotalCountDefault = string.Empty;
        private const string TotalKMKey = "TotalKM_key";
        private readonly string TotalKMDefault = string.Empty;
        private const string TotalTimeKey = "TotalTime_key";
        private readonly string TotalTimeDefault = string.Empty;
        private const string TotalMoneyKey = "TotalMoney_key";
        private readonly string TotalMoneyDefault = string.Empty;

        private const string TotalRechargeKey = "TotalRecharge_key";
        private readonly string TotalRechargeDefault = string.Empty;
        private const string DepositKey = "Deposit_key";
        private readonly string DepositDefault = string.Empty;
        private const string LCBKey = "LCB_key";
        private readonly string LCBDefault = string.Empty;
        private const string TBKey = "TB_key";
        private readonly string TBDefault = string.Empty;
        private const string TotalAccountKey = "TotalAccount_key";
        private readonly string TotalAccountDefault = string.Empty;
        private const string FamilyPlanKey = "FamilyPlan_key";
        private readonly string FamilyPlanDefault = string.Empty;
        private const string EnableLinkCreditKey = "EnableLinkCredit_key";
        private readonly string EnableLinkCreditDefault = string.Empty;
        private const string RideIdKey = "RideId_key";
        private readonly string RideIdDefault = string.Empty;
        private const string LastRideIdKey = "LastRideId_key";
        private readonly string LastRideIdDefault = string.Empty;
        private const string LastRideLatKey = "LastRideLatKey";
        private readonly double LastRideLatDefault = 0.0;
        private const string LastRideLongKey = "LastRideLongKey";
        private readonly double LastRideLongDefault = 0.0;

        private const string CurrentActivePackageTitleKey = "CurrentActivePackageTitle_key";
        private readonly string CurrentActivePackageTitleDefault = string.Empty;

        public string CustomerID
        {
            get => AppSettings.GetValueOrDefault(CustomerIDKey, CustomerIDDefault);
            set { if (AppSettings.AddOrUpdateValue(CustomerIDKey, value)) OnPropertyChanged(); }
        }


        public string StripeCustomerID
        {
            get => AppSettings.GetValueOrDefault(StripeCustomerIDKey, StripeCustomerIDDefault);
            set { if (AppSettings.AddOrUpdateValue(StripeCustomerIDKey, value)) OnPropertyChanged(); }
        }

        public string PaymentGateway
        {
            get => AppSettings.GetValueOrDefault(PaymentGatewayKey, PaymentGatewayDefault);
            set { if (AppSettings.AddOrUpdateValue(PaymentGatewayKey, value)) OnPropertyChanged(); }
        }

        public string FirstName
        {
            get => AppSettings.GetValueOrDefault(FirstNameKey, FirstNameDefault);
            set { if (AppSettings.AddOrUpdateValue(FirstNameKey, value)) OnPropertyChanged(); }
        }

        public string LastName
        {
            get => AppSettings.GetValueOrDefault(LastNameKey, LastNameDefault);
            set { if (AppSettings.AddOrUpdateValue(LastNameKey, value)) OnPropertyChanged(); }
        }

        public string NickName
        {
            get => AppSettings.GetValueOrDefault(NickNameKey, NickNameDefault);
            set { if (AppSettings.AddOrUpdateValue(NickNameKey, value)) OnPropertyChanged(); }
        }

        public string Sex
        {
            get => AppSettings.GetValueOrDefault(SexKey, SexDefault);
            set { if (AppSettings.AddOrUpdateValue(SexKey, value)) OnPropertyChanged(); }
        }

        public string DOB
        {
            get => AppSettings.GetValueOrDefault(DOBKey, DOBDefault);
            set { if (AppSettings.AddOrUpdateValue(DOBKey, value)) OnPropertyChanged(); }
        }

        public string Nationality
        {
            get => AppSettings.GetValueOrDefault(NationalityKey, NationalityDefault);
            set { if (AppSettings.AddOrUpdateValue(NationalityKey, value)) OnPropertyChanged(); }
        }

        public string NationalityName
        {
            get => AppSettings.GetValueOrDefault(NationalityNameKey, NationalityNameDefault);
            set { if (AppSettings.AddOrUpdateValue(NationalityNameKey, value)) OnPropertyChanged(); }
        }

        public string RegTime
        {
            get => AppSettings.GetValueOrDefault(RegTimeKey, RegTimeDefault);
            set { if (AppSettings.AddOrUpdateValue(RegTimeKey, value)) OnPropertyChanged(); }
        }

        public string Avatar
        {
            get => AppSettings.GetValueOrDefault(AvatarKey, AvatarDefault);
            set { if (AppSettings.AddOrUpdateValue(AvatarKey, value)) OnPropertyChanged(); }
        }

        public string Mobile
        {
            get => AppSettings.GetValueOrDefault(MobileKey, MobileDefault);
            set { if (AppSettings.AddOrUpdateValue(MobileKey, value)) OnPropertyChanged(); }
        }

        public string CertType
        {
            get => AppSettings.GetValueOrDefault(CertTypeKey, CertTypeDefault);
            set { if (AppSettings.AddOrUpdateValue(CertTypeKey, value)) OnPropertyChanged(); }
        }

        public string CertNo
        {
            get => AppSettings.GetValueOrDefault(CertNoKey, CertNoDefault);
            set { if (AppSettings.AddOrUpdateValue(CertNoKey, value)) OnPropertyChanged(); }
        }

        public string EmName
        {
            get => AppSettings.GetValueOrDefault(EmNameKey, EmNameDefault);
            set { if (AppSettings.AddOrUpdateValue(EmNameKey, value)) OnPropertyChanged(); }
        }

        public string EmMobile
        {
            get => AppSettings.GetValueOrDefault(EmMobileKey, EmMobileDefault);
            set { if (AppSettings.AddOrUpdateValue(EmMobileKey, value)) OnPropertyChanged(); }
        }

        public string TotalCount
        {
            get => AppSettings.GetValueOrDefault(TotalCountKey, TotalCountDefault);
            set { if (AppSettings.AddOrUpdateValue(TotalCountKey, value)) OnPropertyChanged(); }
        }

        public string TotalKM
        {
            get => AppSettings.GetValueOrDefault(TotalKMKey, TotalKMDefault);
            set { if (AppSettings.AddOrUpdateValue(TotalKMKey, value)) OnPropertyChanged(); }
        }

        public string TotalTime
        {
            get => AppSettings.GetValueOrDefault(TotalTimeKey, TotalTimeDefault);
            set { if (AppSettings.AddOrUpdateValue(TotalTimeKey, value)) OnPropertyChanged(); }
        }

        public string TotalMoney
        {
            get => AppSettings.GetValueOrDefault(TotalMoneyKey, TotalMoneyDefault);
            set { if (AppSettings.AddOrUpdateValue(TotalMoneyKey, value)) OnPropertyChanged(); }
        }

        public string TotalRecharge
        {
            get => AppSettings.GetValueOrDefault(TotalRechargeKey, TotalRechargeDefault);
            set { if (AppSettings.AddOrUpdateValue(TotalRechargeKey, value)) OnPropertyChanged(); }
        }

        public string Deposit
        {
            get => AppSettings.GetValueOrDefault(DepositKey, DepositDefault);
            set { if (AppSettings.AddOrUpdateValue(DepositKey, value)) OnPropertyChanged(); }
        }

        public string LCB
        {
            get => AppSettings.GetValueOrDefault(LCBKey, LCBDefault);
            set { if (AppSettings.AddOrUpdateValue(LCBKey, value)) OnPropertyChanged(); }
        }

        public string TB
        {
            get => AppSettings.GetValueOrDefault(TBKey, TBDefault);
            set { if (AppSettings.AddOrUpdateValue(TBKey, value)) OnPropertyChanged(); }
        }

        public string TotalAccount
        {
            get => AppSettings.GetValueOrDefault(TotalAccountKey, TotalAccountDefault);
            set { if (AppSettings.AddOrUpdateValue(TotalAccountKey, value)) OnPropertyChanged(); }
        }

        public string FamilyPlan
        {
            get => AppSettings.GetValueOrDefault(FamilyPlanKey, FamilyPlanDefault);
            set { if (AppSettings.AddOrUpdateValue(FamilyPlanKey, value)) OnPropertyChanged(); }
        }

        public string EnableLinkCredit
        {
            get => AppSettings.GetValueOrDefault(EnableLinkCreditKey, EnableLinkCreditDefault);
            set { if (AppSettings.AddOrUpdateValue(EnableLinkCreditKey, value)) OnPropertyChanged(); }
        }

        /// <summary>
        /// Holds the current ride: CreateNewRide sets it from the backend's reply, and CompleteRide
        /// clears it to empty.
        /// </summary>
        public string RideId
        {
            get => AppSettings.GetValueOrDefault(RideIdKey, RideIdDefault);
            set { if (AppSettings.AddOrUpdateValue(RideIdKey, value)) OnPropertyChanged(); }
        }

        /// <summary>
        /// Set by CompleteRide to the id of a ride whose completion the backend answered with error
        /// "0".
        /// </summary>
        public string LastRideId
        {
            get => AppSettings.GetValueOrDefault(LastRideIdKey, LastRideIdDefault);
            set { if (AppSettings.AddOrUpdateValue(LastRideIdKey, value)) OnPropertyChanged(); }
        }

        /// <summary>
        /// Last position seen during a ride. Both values at exactly 0.0 mean "none yet" to
        /// CheckRideStatus. Within this class only CheckRideStatus writes them, and CompleteRide
        /// leaves them in place, so they carry over to the next ride.
        /// </summary>
        public double LastRideLat
        {
            get => AppSettings.GetValueOrDefault(LastRideLatKey, LastRideLatDefault);
            set { if (AppSettings.AddOrUpdateValue(LastRideLatKey, value)) OnPropertyChanged(); }
        }

        public double LastRideLong
        {
            get => AppSettings.GetValueOrDefault(LastRideLongKey, LastRideLongDefault);
            set { if (AppSettings.AddOrUpdateValue(LastRideLongKey, value)) OnPropertyChanged(); }
        }

        public string CurrentActivePackageTitle
        {
            get => AppSettings.GetValueOrDefault(CurrentActivePackageTitleKey, CurrentActivePackageTitleDefault);
            set { if (AppSettings.AddOrUpdateValue(CurrentActivePackageTitleKey, value)) OnPropertyChanged(); }
        }

        /// <summary>
        /// Registers a push token with the backend. It is async void, so the caller cannot await
        /// it, the method returns to the caller at its first await, and every failure is handled
        /// inside.
        /// </summary>
        public async void PushTokenToServer(string Token)
        {
            try
            {
                // Nothing is sent, and no alert is shown, when EFID is empty.
                if(EFID != "")
                {
                    HttpClient client = new HttpClient();
                    // A reply longer than 256000 bytes makes the read fail; the exception lands in
                    // the catch below and is dropped.
                    client.MaxResponseContentBufferSize = 256000;

                    // The format string has no placeholders, so the result is ServerUrl with
                    // "/public/resid" appended.
                    var uri = new Uri(string.Format(Settings.ServerUrl + "/public/resid" , string.Empty));



                    // Sent as a form-urlencoded body; the platform field always carries the
                    // literal "Android".
                    var contentPost = new FormUrlEncodedContent(new[]
                    {
                    new KeyValuePair<string, string>("efid", EFID ?? ""),
                    new KeyValuePair<string, string>("token", Token ?? ""),
                    new KeyValuePair<string, string>("platform", "Android")
                });

                    try
                    {
                        // PostAsync buffers the whole reply before returning, which is where the
                        // 256000-byte limit applies.
                        HttpResponseMessage response = await client.PostAsync(uri, contentPost);

                        // A non-success status is dropped without any message.
                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            // An empty body deserializes to null, and reading error below then
                            // throws into the catch.
                            var jsonData = JsonConvert.DeserializeObject<ResidInfo>(content);


                            // "0" in the error field means the backend accepted the token, and
                            // nothing further is done.
                            if (jsonData.error == "0")
                            {

                            }
                            else
                            {
                                // Any other error value is posted through MessagingService under
                                // MessageKeys.Message as a MessagingServiceAlert with an OK
                                // button.
                                MessagingService.Current.SendMessage(MessageKeys.Message, new MessagingServiceAlert
                                {
                                    Title = "Token",
                                    Message = "Error",
                                    Cancel = "OK"
                                });
                            }
                        }

                    }
                    catch (Exception ex)
                    {

                    }
                   
                }

            }
            catch (Exception ex)
            {
                

            }
            finally
            { }
        }

        /// <summary>
        /// Posts one ride position to the backend. The parameters RideId, Latitude and Longitude
        /// hide the properties of the same names, so inside this method those names mean the
        /// arguments, not the stored values. Async void, like the other network calls.
        /// </summary>
        public async void PushLocationToServer(string RideId, double Latitude ,double Longitude)
        {
            try
            {
                // Same EFID gate as PushTokenToServer: when EFID is empty nothing is sent, and the
                // BackgroundLocationChanged message below is never raised.
                if (EFID != "")
                {
                    HttpClient client = new HttpClient();
                    client.MaxResponseContentBufferSize = 256000;

                    var uri = new Uri(string.Format(Settings.ServerUrl + "/public/ridelocation", string.Empty));



                    // Coordinates are formatted with the invariant culture, so the decimal
                    // separator is a dot whatever the device settings.
                    var contentPost = new FormUrlEncodedContent(new[]
                    {
                    new KeyValuePair<string, string>("efid", EFID ?? ""),
                    new KeyValuePair<string, string>("rideid", RideId ?? ""),
                    new KeyValuePair<string, string>("lat", Latitude.ToString(CultureInfo.InvariantCulture) ?? ""),
                    new KeyValuePair<string, string>("long",   Longitude.ToString(CultureInfo.InvariantCulture) ?? ""),
                    new KeyValuePair<string, string>("platform", "Android")
                });

                    try
                    {
                        HttpResponseMessage response = await client.PostAsync(uri, contentPost);

                        // Status handling mirrors PushTokenToServer: a failed status, an
                        // unreadable body or a thrown exception all end without a message.
                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            var jsonData = JsonConvert.DeserializeObject<ResidInfo>(content);


                            if (jsonData.error == "0")
                            {
                                // Sent only after the backend has accepted the position. Listeners
                                // receive "lat,lon" as one string, for example "59.91,10.75",
                                // with a dot under any culture.
                                MessagingService.Current.SendMessage(MessageKeys.BackgroundLocationChanged, Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                // A rejected position raises an alert with the same title and text
                                // as a rejected push token.
                                MessagingService.Current.SendMessage(MessageKeys.Message, new MessagingServiceAlert
                                {
                                    Title = "Token",
                                    Message = "Error",
                                    Cancel = "OK"
                                });
                            }
                        }
                    }
                    catch(Exception ex)
                    {

                    }
                       
                }

            }
            catch (Exception ex)
            {


            }
            finally
            { }
        }

        /// <summary>
        /// Asks the backend whether the member still has an active ride, then forwards the given
        /// position or ends the ride. Unlike the other network methods, it does not check EFID
        /// first. The PushLocationToServer and CompleteRide calls it makes are async void and not
        /// awaited, so they keep running after this method returns.
        /// </summary>
        public async void CheckRideStatus(string RideId, double Latitude, double Longitude)
        {
            try
            {

                using HttpClient client = new HttpClient();
                // The using declaration above disposes this client when the method ends, after
                // both awaits have finished.
                client.MaxResponseContentBufferSize = 256000;

                 // Waits 200 ms before building the request; every call pays this delay.
                 await Task.Delay(200);

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/hasActiveRide", string.Empty));


                // Every field here is a fixed string except reqdata, a JSON object built by
                // concatenation from EFID and Poid read through Current; with the values A1 and B2
                // it is {"efid":"A1","poid":"B2"}.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "YOUR_SIGNATURE"),
                    new KeyValuePair<string, string>("opentime",  "1476253810"),
                    new KeyValuePair<string, string>("reqdata",  "{\"efid\":\"" +Current.EFID +"\",\"poid\":\"" +Current.Poid+"\"}")
                });

                try
                {

                    HttpResponseMessage response = await client.PostAsync(uri, contentPost);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // This reply is read as ActiveRideInfo and judged by its code field, not
                        // by error as in the other methods.
                        var jsonData = JsonConvert.DeserializeObject<ActiveRideInfo>(content);


                        // "0" means a ride is still active; any other code counts as no active
                        // ride.
                        if (jsonData.code == "0")
                        {
                            // When no earlier point is stored, the position is saved and sent with
                            // no distance check.
                            if(LastRideLong == 0.0 && LastRideLat == 0.0)
                            {
                                LastRideLong = Longitude;
                                LastRideLat = Latitude;
                                PushLocationToServer(RideId, Latitude, Longitude);
                            }
                            else
                            {
                                // Distance over the earth's surface, in kilometres, between the
                                // stored point and the new one, using the Xamarin.Essentials
                                // helper.
                                double Distance = Location.CalculateDistance(LastRideLat, LastRideLong, Latitude, Longitude, DistanceUnits.Kilometers);
                                
                                // Only moves under 0.2 km from the last point are sent. With the
                                // last point at 59.9000,10.7500, a fix at 59.9010,10.7500 is about
                                // 0.11 km away and is sent. A fix at 59.9030,10.7500 is about
                                // 0.33 km away and is not sent, but becomes the last point, so the
                                // fixes after it are measured from there.
                                if (Distance < 0.2)
                                {
                                    PushLocationToServer(RideId, Latitude, Longitude);
                                }
                                // Written after the comparison so that Distance is measured from
                                // the previous point; moving these lines above it would make every
                                // distance zero.
                                LastRideLong = Longitude;
                                LastRideLat = Latitude;
                            }

                           
                        }
                        else
                        {
                            // Any code other than "0" ends the ride locally and on the backend
                            // through CompleteRide, passing the argument rather than the stored
                            // RideId.
                            CompleteRide(RideId);
                        }
                    }

                }
                catch (Exception ex)
                {

                }
                



            }

            catch (Exception ex)
            {


            }

            finally { }
        }

        /// <summary>
        /// Registers a new ride under the given id and order number. async void; a failed request
        /// is shown as an alert. Skipped when EFID is empty.
        /// </summary>
        public async void CreateNewRide(string rideId, string OrderNo)
        {
            try
            {
                // When EFID is empty, no request is made, no ride id is stored and location
                // services are not started.
                if (EFID != "")
                {
                    HttpClient client = new HttpClient();
                    client.MaxResponseContentBufferSize = 256000;

                    var uri = new Uri(string.Format(Settings.ServerUrl + "/public/newride", string.Empty));



                    // The caller's rideId and OrderNo go to the backend; the id kept afterwards is
                    // the one the backend returns.
                    var contentPost = new FormUrlEncodedContent(new[]
                    {
                    new KeyValuePair<string, string>("efid", EFID ?? ""),
                    new KeyValuePair<string, string>("rideid", rideId),
                    new KeyValuePair<string, string>("orderno",   OrderNo ?? ""),
                    new KeyValuePair<string, string>("platform", "Android")
                });

                    try
                    {

                        HttpResponseMessage response = await client.PostAsync(uri, contentPost);

                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            var jsonData = JsonConvert.DeserializeObject<CreateRideInfo>(content);


                            if (jsonData.error == "0")
                            {
                                // Here RideId is the stored property (the parameter is rideId), so
                                // the backend's id replaces whatever was stored before.
                                RideId = jsonData.rideid;
                                // Location services start only after the backend accepts the ride,
                                // and the BackgroundLocationStarted message follows.
                                DependencyService.Get<ILocation>().StartServices();
                                MessagingService.Current.SendMessage(MessageKeys.BackgroundLocationStarted);
                            }
                            else
                            {
                                // A rejected ride clears RideId, while a failed HTTP status leaves
                                // it as it was.
                                RideId = "";
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // Unlike the other methods, a thrown exception here reaches the user as an
                        // alert that carries the exception's message.
                        MessagingService.Current.SendMessage(MessageKeys.Message, new MessagingServiceAlert
                        {
                            Title = "Ride",
                            Message = "Error: " + ex.Message,
                            Cancel = "OK"
                        });
                    }
                    


                }

            }
            catch (Exception ex)
            {


            }
            finally
            { }
        }

        /// <summary>
        /// Ends a ride: stops location services, then reports the end to the backend and, on
        /// success, moves the id into LastRideId. The parameter RideId hides the property, so the
        /// property is written as this.RideId.
        /// </summary>
        public async void CompleteRide(string RideId)
        {
            try
            {
                // Stops tracking before the EFID check and before the request, so the services
                // stop even when nothing is sent or the request fails.
                DependencyService.Get<ILocation>().StopServices();

                if (EFID != "")
                {
                    HttpClient client = new HttpClient();
                    client.MaxResponseContentBufferSize = 256000;

                    var uri = new Uri(string.Format(Settings.ServerUrl + "/public/completeride", string.Empty));



                    var contentPost = new FormUrlEncodedContent(new[]
                    {
                    new KeyValuePair<string, string>("efid", EFID ?? ""),
                    new KeyValuePair<string, string>("rideid", RideId ?? ""),
                    new KeyValuePair<string, string>("platform", "Android")
                });

                    try
                    {
                        HttpResponseMessage response = await client.PostAsync(uri, contentPost);

                        if (response.IsSuccessStatusCode)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            // The completion reply is read with the same CreateRideInfo type as in
                            // CreateNewRide, and only its error field is used.
                            var jsonData = JsonConvert.DeserializeObject<CreateRideInfo>(content);


                            // Either answer clears the stored RideId, and only "0" also records
                            // the id as LastRideId; a failed status or an exception leaves RideId
                            // unchanged.
                            if (jsonData.error == "0")
                            {
                                LastRideId = RideId;
                                this.RideId = "";
                            }
                            else
                            {
                                this.RideId = "";
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    
                    
                }

            }
            catch (Exception ex)
            {


            }
            finally
            { }
        }



        /// <summary>
        /// Opens the device's map app at the given coordinates through Xamarin.Essentials.
        /// </summary>
        public void GotoMap(double Lat, double Long)
        {
            // The returned Task is not awaited, so GotoMap returns at once, before the map app has
            // opened.
            Map.OpenAsync(Lat, Long);
        }



        #endregion

        #region Nationality

        /// <summary>
        /// An in-memory list, not kept in the settings store; it starts empty, and each instance
        /// made by Clear brings a new, empty one.
        /// </summary>
        public ObservableCollection<Nationality> countries { get; set; } = new ObservableCollection<Nationality>();

        #endregion
    }
}
