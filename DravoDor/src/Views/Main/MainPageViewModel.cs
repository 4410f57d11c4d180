/*
 * Drives the main screen: a first-run tutorial, an ad banner, login state, the active package and
 * current ride, and the station and link-privilege lists behind the map pins. Each Execute method
 * sends a form POST or a GET to Settings.ServerUrl, deserializes the JSON reply and copies fields
 * into bindable properties or Helper.Settings.Current. Every exception is swallowed, so a failed
 * call leaves earlier values in place. ExecutePostAsync checks the package and then the ride, and
 * the ride check can start the package check again through LoadPOSTCommand. IsBusy is the shared
 * flag that makes ExecutePostAsync and ExecuteQRAsync refuse to start while a busy call runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Threading.Tasks;
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using System.Net.Http;
using Newtonsoft.Json;
using DravoDor.Controls;
using DravoDor.Helper;
using DravoDor.Views;
using DravoDor.Views.Main;
using DravoDor.Views.Login;
using DravoDor.Models;
using DravoDor.Views.Packages;
using DravoDor.Views.Unlock;

using DravoDor.UI.Models;
using DravoDor.UI.Interface;
using DravoDor.UI.Views.LinkPrivileges;
using DravoDor.UI.Views.Stations;
using DravoDor.UI.Views.Web;

namespace DravoDor.Views.Main
{
    /// <summary>
    /// Property changes go through the base class's SetProperty, and IsBusy and Navigation come
    /// from the base class as well.
    /// </summary>
    public class MainPageViewModel : DravoDor.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Holds the tutorial pages. It is filled only in the constructor, and only when the
        /// tutorial has not been dismissed; otherwise it stays an empty collection.
        /// </summary>
        public ObservableCollection<MainTutorial> AllResult
        {
            get => mAllResult;
            set => SetProperty(ref mAllResult, value);
        }

        /// <summary>
        /// Starts true from mTutorialVisible. The constructor turns it off on iOS or when the
        /// tutorial was dismissed, and the "Dismiss" tap turns it off later.
        /// </summary>
        public bool TutorialVisible
        {
            get => mTutorialVisible;
            set => SetProperty(ref mTutorialVisible, value);
        }

        /// <summary>
        /// Stays false until ExecuteAdAsync gets a successful reply with an image URL that is not
        /// the empty string. The "AdMore" and "AdClose" taps hide it again.
        /// </summary>
        public bool AdVisible
        {
            get => mAdVisible;
            set => SetProperty(ref mAdVisible, value);
        }

        public string AdImageURL
        {
            get => _AdImageURL;
            set => SetProperty(ref _AdImageURL, value);
        }

        /// <summary>
        /// ExecuteAdAsync writes _AdMoreURL directly rather than through this setter, so no change
        /// is raised for it. The value is only read when the "AdMore" tap opens the browser page.
        /// </summary>
        public string AdMoreURL
        {
            get => _AdMoreURL;
            set => SetProperty(ref _AdMoreURL, value);
        }

        public string AdTitle
        {
            get => _AdTitle;
            set => SetProperty(ref _AdTitle, value);
        }

        public string AdAction
        {
            get => _AdAction;
            set => SetProperty(ref _AdAction, value);
        }

        public string AdDescription
        {
            get => _AdDescription;
            set => SetProperty(ref _AdDescription, value);
        }

        public string AccountName
        {
            get => _AccountName;
            set => SetProperty(ref _AccountName, value);
        }

        public string ActivePackageDuration
        {
            get => _ActivePackageDuration;
            set => SetProperty(ref _ActivePackageDuration, value);
        }

        public string CurrentBikeNo
        {
            get => _CurrentBikeNo;
            set => SetProperty(ref _CurrentBikeNo, value);
        }

        public string CurrentBikeDuration
        {
            get => _CurrentBikeDuration;
            set => SetProperty(ref _CurrentBikeDuration, value);
        }

        /// <summary>
        /// These are plain auto-properties with no change notification. The checkbox taps in
        /// ExecuteItemTap set them and tell the map through the ShowStationPin and ShowLPPin
        /// messages.
        /// </summary>
        public bool ShowStation { get; set; } = true;
        public bool ShowLP { get; set; } = true;

        /// <summary>
        /// The setter also pushes the inverse into HasNotActivePackage, so bindings on both
        /// properties are told about every change.
        /// </summary>
        public bool HasActivePackage
        {
            get => _HasActivePackage;
            set
            {
                SetProperty(ref _HasActivePackage, value);
                HasNotActivePackage = !_HasActivePackage;
            }
        }

        /// <summary>
        /// The getter ignores _HasNotActivePackage and always returns the inverse of
        /// _HasActivePackage. The setter exists only so SetProperty can announce the change.
        /// </summary>
        public bool HasNotActivePackage
        {
            get => !_HasActivePackage;
            set => SetProperty(ref _HasNotActivePackage, value);
        }

        /// <summary>
        /// Reads false whenever there is no active package, whatever _HasActiveRide holds. For
        /// example, with _HasActiveRide true and HasActivePackage false it returns false, so
        /// callers set HasActivePackage to true before setting this.
        /// </summary>
        public bool HasActiveRide
        {
            get
            {
                if (!HasActivePackage)
                {
                    return false;
                }

                return _HasActiveRide;
            }
            set
            {
                SetProperty(ref _HasActiveRide, value);
                // This inverts the raw backing field. HasNotActiveRide's getter, however, inverts
                // HasActiveRide, which also includes the package check.
                HasNotActiveRide = !_HasActiveRide;
            }
        }

        public bool HasNotActiveRide
        {
            get
            {
                return !HasActiveRide;
            }
            set => SetProperty(ref _HasNotActiveRide, value);
        }

        /// <summary>
        /// Set only when ExecutePostAsync receives an order number. Nothing here clears it when the
        /// package ends, so it can still hold the last package.
        /// </summary>
        public PackageDetail CurrentPackageData
        { get; set; }

        /// <summary>
        /// True only while a package is active and no ride is in progress. ExecutePostAsync and
        /// ExecutePostRideStatusAsync set it together with EnableScan.
        /// </summary>
        public bool ShowScan
        {
            get => _ShowScan;
            set => SetProperty(ref _ShowScan, value);
        }

        /// <summary>
        /// The setter mirrors the inverse into IsNotLogin, so the two values are always set as a
        /// pair.
        /// </summary>
        public bool IsLogin
        {
            get => _IsLogin;
            set
            {
                SetProperty(ref _IsLogin, value);
                IsNotLogin = !IsLogin;
            }
        }

        public bool IsNotLogin
        {
            get => _IsNotLogin;
            set => SetProperty(ref _IsNotLogin, value);
        }

        public bool EnableScan
        {
            get => _EnableScan;
            set => SetProperty(ref _EnableScan, value);
        }

        /// <summary>
        /// Blocks repeated "PurchasePackage" taps from pushing several package pages. The tap sets
        /// it to false, and nothing in this class sets it back to true.
        /// </summary>
        bool _PurchasePackageEnabled = true;
        public bool PurchasePackageEnabled
        {
            get => _PurchasePackageEnabled;
            set => SetProperty(ref _PurchasePackageEnabled, value);
        }

        public ObservableCollection<StationDetail> AllStations
        {
            get => allStation;
            set => SetProperty(ref allStation, value);
        }

        public ObservableCollection<LinkPrivilegesDetail> AllLP
        {
            get => allLP;
            set => SetProperty(ref allLP, value);
        }

        /// <summary>
        /// The icon file name doubles as the checkbox state. ExecuteItemTap compares it against
        /// "checkbox_70x70_checked.png" to decide which way to toggle.
        /// </summary>
        public string StationCheckedIcon
        {
            get => _StationCheckedIcon;
            set => SetProperty(ref _StationCheckedIcon, value);
        }
        public string LPCheckedIcon
        {
            get => _LPCheckedIcon;
            set => SetProperty(ref _LPCheckedIcon, value);
        }

        /// <summary>
        /// Prepares the tutorial, login and package flags from stored settings. It also registers
        /// the handlers that react to the background location service starting and stopping.
        /// </summary>
        public MainPageViewModel(INavigation navigation) : base(navigation)
        {
            // On iOS the tutorial is marked dismissed and saved, so it never shows there.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Helper.Settings.Current.TutorialDismiss = true;
                TutorialVisible = false;
            }
            // Builds the eight tutorial pages only when the user has not dismissed them before.
            if (!Helper.Settings.Current.TutorialDismiss)
            {
                ObservableCollection<MainTutorial> Result = new ObservableCollection<MainTutorial>();

                Result.Add(new MainTutorial()
                {
                    Instruction = "Penang Bike Share",
                    InstructionTitle = "ElneTor",
                    ImageURL = "Tutorial1.png"
                });
                Result.Add(new MainTutorial()
                {
                    Instruction = "Simple, Fast and Easy",
                    InstructionTitle = "Signup",
                    ImageURL = "Tutorial2.PNG"
                });
                Result.Add(new MainTutorial()
                {
                    Instruction = "Pick a package that best suit you",
                    InstructionTitle = "Select Package",
                    ImageURL = "Tutorial3.PNG"
                });
                Result.Add(new MainTutorial()
                {
                    Instruction = "We accept major credit / debit card",
                    InstructionTitle = "Payment",
                    ImageURL = "Tutorial4.PNG"
                });
                Result.Add(new MainTutorial()
                {
                    Instruction = "Scan QR Code to release bike",
                    InstructionTitle = "Scan",
                    ImageURL = "Tutorial5.PNG"
                });
                Result.Add(new MainTutorial()
                {
                    Instruction = "Penang Bike Share",
                    InstructionTitle = "Safely Return",
                    ImageURL = "Tutorial6.PNG"
                });
                Result.Add(new MainTutorial()
                {
                    Instruction = "1 email account is eligible to take 1 bike only.",
                    InstructionTitle = "1 Bike = 1 Account",
                    ImageURL = "Tutorial7.PNG"
                });
                Result.Add(new MainTutorial()
                {
                    Instruction = "This app require activce internet connection to use it",
                    InstructionTitle = "Mobile Data / Wifi",
                    ImageURL = "Tutorial8.PNG"
                });
                AllResult = null;
                AllResult = Result;
            }
            else
            {
                TutorialVisible = false;
            }

            // Shows the stored email as the account name. HasActivePackage starts false until a
            // server reply says otherwise.
            AccountName = Helper.Settings.Current.Email;
            HasActivePackage = false;

            // The user counts as logged in when a stored EFID exists; only an empty EFID counts as
            // logged out.
            if (Helper.Settings.Current.EFID == "")
            {
                IsLogin = false;
            }
            else
            {
                IsLogin = true;
            }

            // Removing any earlier handler first keeps a single handler per message, even when
            // this view model is created again.
            MessagingService.Current.Unsubscribe("BackgroundLocationStarted");
            MessagingService.Current.Subscribe("BackgroundLocationStarted", (s) =>
            {
                // HasActivePackage is set before HasActiveRide so that the ride getter does not
                // report false. Because dtStart is taken just now, Diff is about 0 and the
                // duration reads "0 Mins", while the bike number becomes "SG0001".
                HasActivePackage = true;
                string bikeNo = "0001";
                DateTime dtStart = DateTime.Now;
                double Diff = DateTime.Now.Subtract(dtStart).TotalMinutes;
                CurrentBikeDuration = Math.Round(Diff, 0).ToString() + " Mins";
                CurrentBikeNo = "SG" + bikeNo;
                HasActiveRide = true;
                ShowScan = false;
                EnableScan = false;
            });

            MessagingService.Current.Unsubscribe("BackgroundLocationStopped");
            MessagingService.Current.Subscribe("BackgroundLocationStopped", (s) =>
            {
                // Clears the ride display and then asks for the package state again.
                // LoadPOSTCommand does nothing if another busy call is still running.
                CurrentBikeDuration = "-";
                CurrentBikeNo = "-";
                HasActiveRide = false;
                LoadPOSTCommand.Execute("");
            });
        }

        #region -- Private fields --
        ObservableCollection<MainTutorial> mAllResult = new ObservableCollection<MainTutorial>();
        bool mTutorialVisible = true;
        bool mAdVisible = false;
        #endregion

        #region backing fields
        /// <summary>
        /// Only _AdMoreURL among these fields is written directly from outside its property, by
        /// ExecuteAdAsync.
        /// </summary>
        public string _AdImageURL = null;
        public string _AdMoreURL = "https://www.cycleshare.example";
        public string _AdTitle = "";
        public string _AdAction = "";
        public string _AdDescription = "";

        public string _AccountName = "";
        public string _ActivePackageDuration = "";
        public string _CurrentBikeNo = "";

        public string _CurrentBikeDuration = "";

        /// <summary>
        /// The "HasNot" fields are only the storage SetProperty compares against, because the
        /// matching getters compute their values instead of reading them.
        /// </summary>
        public bool _HasActivePackage = false;
        public bool _HasNotActivePackage = false;
        public bool _HasActiveRide = false;
        public bool _HasNotActiveRide = false;
        public bool _ShowScan = false;
        public bool _IsLogin = false;
        public bool _IsNotLogin = false;
        public bool _EnableScan = false;

        public ObservableCollection<StationDetail> allStation = new ObservableCollection<StationDetail>();
        public ObservableCollection<LinkPrivilegesDetail> allLP = new ObservableCollection<LinkPrivilegesDetail>();

        /// <summary>
        /// Both icons start checked, which matches ShowStation and ShowLP starting true.
        /// </summary>
        private string _StationCheckedIcon = "checkbox_70x70_checked.png";
        private string _LPCheckedIcon = "checkbox_70x70_checked.png";

        #endregion
        ICommand loadPostMyProfileCommand;
        /// <summary>
        /// Created once on first use. The command parameter is ignored.
        /// </summary>
        public ICommand LoadPOSTMyProfileCommand => loadPostMyProfileCommand ?? (loadPostMyProfileCommand = new Command(async (f) => await ExecutePostMyProfileAsync(false)));

        /// <summary>
        /// Posts the stored EFID to the profile endpoint. On code "0" it copies the member fields
        /// into Helper.Settings.Current and sends "ElneTorCreditUpdated"; on any other code it
        /// shows an alert. It does not check IsBusy first, its finally always clears IsBusy, and it
        /// always returns true.
        /// </summary>
        public async Task<bool> ExecutePostMyProfileAsync(bool force = false)
        {
            try
            {
                IsBusy = true;
                HttpClient client = new HttpClient();

                // A reply over 256000 bytes makes the read throw. The inner catch takes it, so no
                // setting is changed.
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);


                // The URL contains no format placeholders, so string.Format returns it unchanged.
                Uri uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/profile", string.Empty));
                // reqdata is JSON built by string concatenation, with the EFID placed between the
                // quotes as it is.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+Helper.Settings.Current.EFID+"\"}")
                });

                try
                {
                    HttpResponseMessage response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        MemberInfo jsonData = JsonConvert.DeserializeObject<MemberInfo>(content);

                        // A code of "0" is the only reply treated as success. A non-success HTTP
                        // status does nothing at all.
                        if (jsonData.code == "0")
                        {
                            Helper.Settings.Current.FirstName = jsonData.resdata.firstName;
                            Helper.Settings.Current.LastName = jsonData.resdata.lastname;
                            Helper.Settings.Current.NickName = jsonData.resdata.nickname;
                            Helper.Settings.Current.Nationality = jsonData.resdata.nationality;
                            Helper.Settings.Current.NationalityName = jsonData.resdata.nationalityName;
                            Helper.Settings.Current.DOB = jsonData.resdata.birth;
                            Helper.Settings.Current.Sex = jsonData.resdata.sex;
                            Helper.Settings.Current.Avatar = jsonData.resdata.avatar;
                            Helper.Settings.Current.CertNo = jsonData.resdata.certNo;
                            Helper.Settings.Current.CertType = jsonData.resdata.certType;
                            Helper.Settings.Current.Deposit = jsonData.resdata.deposit;
                            Helper.Settings.Current.EmMobile = jsonData.resdata.emMobile;
                            Helper.Settings.Current.EmName = jsonData.resdata.emName;
                            Helper.Settings.Current.LCB = jsonData.resdata.lcb;
                            Helper.Settings.Current.RegTime = jsonData.resdata.regtime;
                            Helper.Settings.Current.TB = jsonData.resdata.tb;
                            Helper.Settings.Current.TotalAccount = jsonData.resdata.account;
                            Helper.Settings.Current.TotalCount = jsonData.resdata.totalCount;
                            Helper.Settings.Current.TotalKM = jsonData.resdata.totalKm;
                            Helper.Settings.Current.TotalMoney = jsonData.resdata.totalMoney;
                            Helper.Settings.Current.TotalRecharge = jsonData.resdata.totalRecharge;
                            Helper.Settings.Current.TotalTime = jsonData.resdata.totalTime;
                            Helper.Settings.Current.FamilyPlan = jsonData.resdata.familyplan;
                            Helper.Settings.Current.EnableLinkCredit = jsonData.resdata.enableLinkCredit;
                            Helper.Settings.Current.PaymentGateway = jsonData.resdata.payment_gateway;

                            Helper.Settings.Current.StripeCustomerID = jsonData.resdata.stripe_customerId;
                            // Tells other screens that the stored profile values, including the
                            // credit totals, have been refreshed.
                            MessagingService.Current.SendMessage("ElneTorCreditUpdated");
                        }
                        else
                        {
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "My Profile",
                                Message = "Error",
                                Cancel = "OK",
                            });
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
            finally
            {
                // Runs on both the success and exception paths, so the busy indicator is always
                // released.
                IsBusy = false;
            }
            return true;

        }
        ICommand loadPostCommand;
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async (f) => await ExecutePostAsync(false)));

        /// <summary>
        /// Reads the active package and then the ride state. It returns false only when another
        /// busy call is already running; every other path returns true, including failures and an
        /// expired package.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            // This guard is also what stops the nested LoadPOSTCommand call in
            // ExecutePostRideStatusAsync from starting a second package check while this one is
            // still running.
            if (IsBusy) return false;
            try
            {
                IsBusy = true;
                HttpClient client = new HttpClient();

                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);


                Uri uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/hasActivePackageDetail", string.Empty));
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+Helper.Settings.Current.EFID+"\"}")
                });

                try
                {
                    HttpResponseMessage response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        PackageInfo jsonData = JsonConvert.DeserializeObject<PackageInfo>(content);

                        if (jsonData.code == "0")
                        {
                            // EnableLinkCredit is stored by ExecutePostMyProfileAsync, so this
                            // message reflects the last profile load.
                            if(Helper.Settings.Current.EnableLinkCredit == "1") { 
                                MessagingService.Current.SendMessage("EnableLinkCredit");
                            }

                            // A null, empty or literal "null" order number means no package. The
                            // order number and package title are cleared, and the menu is sent
                            // "-".
                            if (jsonData.resdata.orderno == null || jsonData.resdata.orderno == "" || jsonData.resdata.orderno == "null")
                            {
                                HasActivePackage = false;
                                ShowScan = false;
                                EnableScan = false;
                                Helper.Settings.Current.Poid = "";
                                Helper.Settings.Current.CurrentActivePackageTitle = "-";
                                MessagingService.Current.SendMessage("ActivePackageUpdated", new MenuPageInfo { ActivePackage = "-" });
                            }
                            else
                            {

                                // Poid is sent in ExecutePostRideStatusAsync's request, so it must
                                // be stored before the ride check below.
                                Helper.Settings.Current.Poid = jsonData.resdata.orderno;

                                if (Helper.Settings.Current.Poid == null)
                                    Helper.Settings.Current.Poid = "";

                                // HasActivePackage goes true before HasActiveRide is reset.
                                // ShowScan and EnableScan then let the user scan a bike.
                                CurrentPackageData = jsonData.resdata;
                                HasActivePackage = true;
                                HasActiveRide = false;
                                ShowScan = true;
                                EnableScan = true;

                                try
                                {
                                    // The remaining time is the end time minus now. For example,
                                    // an end 2 days, 3 hours and 5 minutes ahead gives "2days,
                                    // 3hrs, 5mins"; the seconds argument has no placeholder and is
                                    // dropped.
                                    string packageEnd = jsonData.resdata.endtime;
                                    DateTime dtEnd = System.DateTime.Parse(packageEnd);
                                    DateTime dtNow = System.DateTime.Now;
                                    TimeSpan span = dtEnd - dtNow;
                                    // A negative span means the package has ended. The state is
                                    // reset as if there were no package, and the method returns
                                    // before the ride check runs, with finally still clearing
                                    // IsBusy.
                                    if (span.TotalMilliseconds < 0)
                                    {
                                        //Expired Package
                                        HasActivePackage = false;
                                        ShowScan = false;
                                        EnableScan = false;
                                        Helper.Settings.Current.Poid = "";
                                        Helper.Settings.Current.CurrentActivePackageTitle = "-";
                                        MessagingService.Current.SendMessage("ActivePackageUpdated", new MenuPageInfo { ActivePackage = "-" });

                                        return true;
                                    }

                                    String strTill = String.Format("{0}days, {1}hrs, {2}mins", span.Days, span.Hours, span.Minutes, span.Seconds);

                                    ActivePackageDuration = strTill;
                                }
                                catch (Exception e)
                                {
                                    // An end time that cannot be parsed leaves the duration empty.
                                    // The package still counts as active, and the title becomes
                                    // the package title followed by " - ".
                                    ActivePackageDuration = "";
                                }


                                // The same text is stored in the settings and sent to the menu
                                // through "ActivePackageUpdated".
                                String strPackageTitle = CurrentPackageData.title + " - " + ActivePackageDuration;
                                Helper.Settings.Current.CurrentActivePackageTitle = strPackageTitle;

                                MessagingService.Current.SendMessage("ActivePackageUpdated", new MenuPageInfo { ActivePackage = strPackageTitle });

                                try
                                {
                                    if (CurrentPackageData.payType == "4" && CurrentPackageData.title.IndexOf("Family Package") >= 0)
                                    {
                                        //Family Package
                                    }
                                }
                                catch (Exception e)
                                {

                                }
                                // IsBusy is still true here, and the ride check's finally clears
                                // it before this method's own finally runs.
                                await ExecutePostRideStatusAsync(true);

                            }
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
            finally
            {
                IsBusy = false;
            }
            return true;

        }

        ICommand loadPostRideStatusCommand;
        /// <summary>
        /// The command parameter must be a boxed bool; any other value makes the cast throw before
        /// the request starts.
        /// </summary>
        public ICommand LoadPOSTRideStatusCommand => loadPostRideStatusCommand ?? (loadPostRideStatusCommand = new Command(async (f) => await ExecutePostRideStatusAsync((bool)f)));

        /// <summary>
        /// Asks the server whether a ride is in progress for the stored EFID and Poid. It does not
        /// check IsBusy, showBusy only decides whether IsBusy is set, and its finally always clears
        /// IsBusy.
        /// </summary>
        public async Task<bool> ExecutePostRideStatusAsync(bool showBusy = true)
        {
            try
            {
                if(showBusy)
                    IsBusy = true;
                HttpClient client = new HttpClient();

                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);


                Uri uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/hasActiveRide", string.Empty));
                // Unlike the other posts, reqdata also carries Poid, which ExecutePostAsync stores
                // from the package's order number.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+Helper.Settings.Current.EFID+"\",\"poid\":\""+Helper.Settings.Current.Poid+"\"}")
                });

                try
                {
                    HttpResponseMessage response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        ActiveRideInfo jsonData = JsonConvert.DeserializeObject<ActiveRideInfo>(content);
                        // Code "0" means a ride is in progress. The minutes come from the ride's
                        // open time. For example, 12.6 minutes gives "13 Mins", while 12.5 rounds
                        // to "12 Mins" because Math.Round rounds to even. The bike number gets the
                        // "PG" prefix.
                        if (jsonData.code == "0")
                        {
                            HasActivePackage = true;
                            string bikeNo = jsonData.resdata.c_bikeno;
                            DateTime dtStart = DateTime.Parse(jsonData.resdata.c_opentime);
                            double Diff = DateTime.Now.Subtract(dtStart).TotalMinutes;
                            CurrentBikeDuration = Math.Round(Diff, 0).ToString() + " Mins";
                            CurrentBikeNo = "PG" + bikeNo;
                            HasActiveRide = true;
                            ShowScan = false;
                            EnableScan = false;
                        }
                        else
                        { //Stop Countdown, no active ride
                            CurrentBikeDuration = "-";
                            CurrentBikeNo = "-";
                            // Only when a ride was showing before is the stored ride completed
                            // locally. Errors from that step are ignored.
                            if(HasActiveRide == true)
                            {
                                try
                                {
                                    Helper.Settings.Current.CompleteRide(Helper.Settings.Current.RideId);
                                }
                                catch(Exception e)
                                {

                                }
                            }
                            // The location service is stopped on every reply with no ride, even
                            // when no ride was showing.
                            HasActiveRide = false;

                            DependencyService.Get<ILocation>().StopServices();

                            // This runs the package check again. It is skipped whenever IsBusy is
                            // still true, which covers calls from ExecutePostAsync and calls made
                            // with showBusy true.
                            LoadPOSTCommand.Execute("");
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
            finally
            {
                IsBusy = false;
            }
            return true;

        }

        ICommand loadAllStationCommand;
        public ICommand LoadAllStationCommand => loadAllStationCommand ?? (loadAllStationCommand = new Command(async (f) => await ExecutePostStationAsync(false)));
        /// <summary>
        /// Replaces AllStations as a whole on code "0" and keeps the old list on any other reply.
        /// It never touches IsBusy. The request body is fixed and does not use the stored device
        /// location.
        /// </summary>
        public async Task<bool> ExecutePostStationAsync(bool force = false)
        {
            try
            {
                HttpClient client = new HttpClient();

                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);


                Uri uri = new Uri(string.Format(Settings.ServerUrl + "/website/ride/StationList", string.Empty));
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"type\":\"1\",\"scop\":\"2\",\"lng\":\"111.692952\",\"lat\":\"29.038467\"}")
                });

                try
                {
                    HttpResponseMessage response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        DravoDor.Models.StationInfo jsonData = JsonConvert.DeserializeObject<DravoDor.Models.StationInfo>(content);
                        if (jsonData.code == "0")
                        {
                            AllStations = jsonData.resdata;
                        }
                        else
                        {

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
            finally
            {
            }
            return true;

        }

        ICommand loadAllLPCommand;
        public ICommand LoadAllLPCommand => loadAllLPCommand ?? (loadAllLPCommand = new Command(async (f) => await ExecutePostLPAsync(false)));
        /// <summary>
        /// Uses a GET with no body. Here success is error equal to "0", and on success the whole
        /// AllLP list is replaced.
        /// </summary>
        public async Task<bool> ExecutePostLPAsync(bool force = false)
        {
            try
            {
                HttpClient client = new HttpClient();

                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);

                Uri uri = new Uri(string.Format(Settings.ServerUrl + "/public/linkprivileges", string.Empty));
                try
                {
                    HttpResponseMessage response = await client.GetAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        LinkPrivileges jsonData = JsonConvert.DeserializeObject<LinkPrivileges>(content);
                        if (jsonData.error == "0")
                        {
                            AllLP = jsonData.link_privileges;
                        }
                        else
                        {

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
            finally
            {
            }
            return true;

        }

        ICommand loadQRCommand;
        /// <summary>
        /// A parameter that is not a string reaches ExecuteQRAsync as null, and null is then sent
        /// as an empty QR code.
        /// </summary>
        public ICommand LoadQRCommand => loadQRCommand ?? (loadQRCommand = new Command(async (f) => await ExecuteQRAsync(f as string)));

        /// <summary>
        /// Sends the scanned code to the ride endpoint. On code "0" it sends "Scanned" with the
        /// reply data; otherwise it shows the server's message in an alert. reqdata is serialized
        /// with JsonConvert, so the values are escaped.
        /// </summary>
        async Task<bool> ExecuteQRAsync(string QR)
        {
            if (IsBusy) return false;

            try
            {
                IsBusy = true;
                HttpClient client = new HttpClient();

                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);


                Uri uri = new Uri(string.Format(Settings.ServerUrl + "/api/ride/voice", string.Empty));
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { efid = Helper.Settings.Current.EFID, qrcode = QR ?? "", type = "1" }))
                });

                try
                {
                    HttpResponseMessage response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        ScanBikeInfo jsonData = JsonConvert.DeserializeObject<ScanBikeInfo>(content);
                        if (jsonData.code == "0")
                        {
                            // Success
                            MessagingService.Current.SendMessage("Scanned", jsonData.resdata);
                        }
                        else
                        {

                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Error",
                                Message = "Bike Request Error: " + jsonData.msg,
                                Cancel = "OK",
                            });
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
            finally
            {
                IsBusy = false;
            }
            return true;

        }
        ICommand loadAdCommand;
        public ICommand LoadAdCommand => loadAdCommand ?? (loadAdCommand = new Command(async (f) => await ExecuteAdAsync(f as string)));

        /// <summary>
        /// Loads the ad banner without using IsBusy. On error "0" it copies the ad fields and shows
        /// the banner unless the image URL is exactly the empty string.
        /// </summary>
        async Task<bool> ExecuteAdAsync(string parameter)
        {
            try
            {
                HttpClient client = new HttpClient();

                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);


                Uri uri = new Uri(string.Format(Settings.ServerUrl + "/public/ad", string.Empty));
                try
                {
                    HttpResponseMessage response = await client.GetAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        AdInfo jsonData = JsonConvert.DeserializeObject<AdInfo>(content);
                        if (jsonData.error == "0")
                        {
                            AdTitle = jsonData.name;
                            AdDescription = jsonData.description;
                            AdAction = jsonData.action;
                            AdImageURL = jsonData.imageurl;
                            _AdMoreURL = jsonData.url;
                            if (AdImageURL != "")
                            {
                                AdVisible = true;
                            }

                        }
                        else
                        {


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
            finally
            {
            }
            return true;

        }

        #region -- Command members --
        ICommand itemTap;

        /// <summary>
        /// The parameter is the tapped element's id string. An unknown or null id matches no case
        /// and does nothing.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async (p) => await ExecuteItemTap(p as string)));

        /// <summary>
        /// Every case either flips local state, sends a message or pushes a modal page. The method
        /// always returns true.
        /// </summary>
        async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "AdMore":
                    // An action containing "scan" in any letter case opens the scanner; any other
                    // action opens AdMoreURL in a browser page. Both hide the banner first.
                    if (AdAction.ToLower().IndexOf("scan") >= 0)
                    {
                        AdVisible = false;
                        //Scan
                        await Navigation.PushModalAsync(new ElneTorNavigationPage(new DravoDor.Views.Unlock.Scan(this, "Scan QR Code")));
                    }
                    else
                    {

                        AdVisible = false;
                        ElneTorNavigationPage Website = new ElneTorNavigationPage(new BrowserPage("Website", AdMoreURL));
                        await Navigation.PushModalAsync(Website);
                    }
                    break;

                case "AdClose":
                    AdVisible = false;
                    break;
                case "Login":
                    ElneTorNavigationPage login = new ElneTorNavigationPage(new DravoDor.Views.Login.Login("Login"));
                    await Navigation.PushModalAsync(login);

                    break;

                case "StationCheckTouched":
                    // The current icon decides the new state. The map is told through
                    // "ShowStationPin", and the "LP" case below works the same way with
                    // "ShowLPPin".
                    if (StationCheckedIcon == "checkbox_70x70_checked.png")
                    {
                        StationCheckedIcon = "checkbox_70x70_unchecked.png";
                        ShowStation = false;
                        MessagingService.Current.SendMessage<bool>("ShowStationPin", false);

                    }
                    else
                    {
                        StationCheckedIcon = "checkbox_70x70_checked.png";
                        ShowStation = true;
                        MessagingService.Current.SendMessage<bool>("ShowStationPin", true);
                    }
                    break;

                case "LPCheckTouched":
                    if (LPCheckedIcon == "checkbox_70x70_checked.png")
                    {
                        LPCheckedIcon = "checkbox_70x70_unchecked.png";
                        ShowLP = false;
                        MessagingService.Current.SendMessage<bool>("ShowLPPin", false);

                    }
                    else
                    {
                        LPCheckedIcon = "checkbox_70x70_checked.png";
                        ShowLP = true;
                        MessagingService.Current.SendMessage<bool>("ShowLPPin", true);
                    }
                    break;
                case "LPList":
                    // The list page gets the current AllLP collection and the stored coordinates,
                    // so it shows whatever ExecutePostLPAsync last loaded.
                    ElneTorNavigationPage LPList = new ElneTorNavigationPage(new LPList(AllLP, Helper.Settings.Current.Latitude, Helper.Settings.Current.Longitude, "Link Privileges List"));
                    await Navigation.PushModalAsync(LPList);

                    break;


                case "StationList":
                    // As with the link-privileges list, this page gets the current AllStations
                    // collection and the stored coordinates.
                    ElneTorNavigationPage StationList = new ElneTorNavigationPage(new StationList(AllStations, Helper.Settings.Current.Latitude, Helper.Settings.Current.Longitude, "Stations List"));
                    await Navigation.PushModalAsync(StationList);

                    break;
                case "Menu":
                    MessagingService.Current.SendMessage("ShowMenu");
                    break;
                case "LocateMe":
                    MessagingService.Current.SendMessage("LocationServiceChanged");


                    break;
                case "PurchasePackage":
                    // The first tap disables further purchase taps, and this class never enables
                    // them again.
                    if (!PurchasePackageEnabled)
                        break;

                    PurchasePackageEnabled = false;
                    ElneTorNavigationPage BuyP = new ElneTorNavigationPage(new AllPackages("Buy Package"));
                    await Navigation.PushModalAsync(BuyP);
                    break;

                case "Dismiss":
                    // Saves the dismissal so the constructor skips the tutorial the next time it
                    // runs.
                    Helper.Settings.Current.TutorialDismiss = true;
                    TutorialVisible = false;
                    break;
                case "Scan":
                    // This view model is passed to the scan page.
                    await Navigation.PushModalAsync(new ElneTorNavigationPage(new DravoDor.Views.Unlock.Scan(this, "Scan QR Code")));

                    break;
            }

            return true;
        }

        /// <summary>
        /// Looks up an address for the stored latitude and longitude. It saves the locality as
        /// CurrentAddress and a comma-joined address as CurrentFullAddress. No command in this
        /// class calls it.
        /// </summary>
        public async Task ExecuteLocationAddress()
        {
            try
            {
                String URL = Settings.ServerUrl + "/maps/api/geocode/json?latlng=";

                HttpClient clientLocation = new HttpClient();
                clientLocation.MaxResponseContentBufferSize = 256000;

                URL = URL + Helper.Settings.Current.Latitude.ToString()+","+Helper.Settings.Current.Longitude.ToString();
                URL = URL + "&key=YOUR_GOOGLE_MAPS_API_KEY";

                Uri uri = new Uri(string.Format(URL, string.Empty));

                try
                {
                    HttpResponseMessage response = await clientLocation.GetAsync(uri);
                    if (response.IsSuccessStatusCode)
                    {

                        try
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            GoogleGeoCodeResponse g = JsonConvert.DeserializeObject<GoogleGeoCodeResponse>(content);
                            // An empty results array makes this index throw. The catch then leaves
                            // the stored address unchanged.
                            var addr = g.results[0].address_components;

                            string strFullAddress = "";
                            string strLocality = "";
                            // Each component is classified only by its first type, in the order
                            // the reply lists them. A "route" overwrites the text built so far,
                            // and other parts are appended after ", ". For example, street_number
                            // "12", route "Main Rd", locality "Town" gives "Main Rd, Town",
                            // because the route overwrites ", 12".
                            foreach (var a in addr)
                            {
                                if(a.types[0] == "route")
                                {
                                    strFullAddress = a.long_name;
                                }
                                if (a.types[0] == "locality")
                                {
                                    strLocality = a.long_name;
                                    strFullAddress = strFullAddress + ", " + a.long_name;
                                }
                                if (a.types[0] == "country")
                                {
                                    string Country = a.long_name;
                                }
                                if(a.types[0] == "postal_code_prefix")
                                {
                                    string strPoscode = a.long_name;
                                }
                                if (a.types[0] == "postal_code")
                                {
                                    // The postal code is saved to its own setting and also
                                    // appended to the full address.
                                    Helper.Settings.Current.Poscode = a.long_name;
                                    strFullAddress = strFullAddress + ", " + a.long_name;
                                }
                                if (a.types[0] == "street_number")
                                {
                                    string StreetNumber = a.long_name;
                                    strFullAddress = strFullAddress + ", " + a.long_name;
                                }
                            }

                            // CurrentAddress holds only the locality, while CurrentFullAddress
                            // holds the joined text.
                            Helper.Settings.Current.CurrentAddress = strLocality;
                            Helper.Settings.Current.CurrentFullAddress = strFullAddress;

                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    else
                    {
                        var content = response.Content;
                    }

                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion
    }
}
