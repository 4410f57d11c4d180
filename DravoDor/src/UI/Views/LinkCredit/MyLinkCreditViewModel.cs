/*
 * Loads the profile of the member whose EFID is stored in Settings, that member's family-plan list
 * and the top-up package list from the server, and opens the add-family or top-up page when an
 * item is tapped. The profile load is the main path. It posts the EFID, keeps the returned
 * MemberDetail and copies its fields into the shared Settings. It then sends ElneTorCreditUpdated,
 * awaits the family-plan load when FamilyPlan is "-1", and awaits the package-list load after
 * that. All three requests post the same form shape, and each uses resdata only when the response
 * code is "0". ElneTorCredit reads Settings and CurrentPackage follows an ActivePackageUpdated
 * message, so other parts of the app change what this model shows.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using FormsToolkit;
using Xamarin.Forms;

namespace DravoDor.UI.Views.LinkCredit
{
    public class MyLinkCreditViewModel : DravoDor.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Wires CurrentPackage to the active-package message and seeds it from settings.
        /// </summary>
        public MyLinkCreditViewModel(INavigation navigation) : base(navigation)
        {
            // Unsubscribing the same key and type before subscribing keeps repeated constructions
            // from stacking handlers for ActivePackageUpdated.
            MessagingService.Current.Unsubscribe<DravoDor.Views.Main.MenuPageInfo>("ActivePackageUpdated");
            MessagingService.Current.Subscribe<DravoDor.Views.Main.MenuPageInfo>("ActivePackageUpdated", (s, info) =>
            {
                // The handler assigns through the CurrentPackage setter, so the new title goes
                // through SetProperty like any other change.
                CurrentPackage = info.ActivePackage;
            });

            // Seeds the title from settings so the property has a value before any
            // ActivePackageUpdated message arrives.
            CurrentPackage = DravoDor.Helper.Settings.Current.CurrentActivePackageTitle;
        }
        #region Properties
        /// <summary>
        /// These are plain auto-properties starting as empty strings, so setting them raises no
        /// change notification through SetProperty.
        /// </summary>
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Username { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string Password { get; set; } = "";
        public string ConfirmPassword { get; set; } = "";
        public string Country { get; set; } = "";

        string _ElneTorCredit;
        /// <summary>
        /// Computed on every read from Settings.TotalAccount with an "RM " prefix, so TotalAccount
        /// "12.50" reads as "RM 12.50"; the setter stores into _ElneTorCredit, which the getter
        /// never reads.
        /// </summary>
        public string ElneTorCredit
        {
            get { return "RM " + DravoDor.Helper.Settings.Current.TotalAccount; }
            set { SetProperty(ref _ElneTorCredit, value); }
        }

        string _CurrentPackage;
        public string CurrentPackage
        {
            get { return _CurrentPackage; }
            set { SetProperty(ref _CurrentPackage, value); }
        }

        string _MyName;
        /// <summary>
        /// Derived from MyProfileDetail rather than _MyName: it gives the loaded nickname in upper
        /// case, so "max" gives "MAX", and "" when no profile is loaded.
        /// </summary>
        public string MyName
        {
            get {
                if (MyProfileDetail != null)
                {
                    // A loaded profile with no nickname gives "".
                    return MyProfileDetail.nickname?.ToUpper() ?? "";
                }else  return ""; }
            set { SetProperty(ref _MyName, value); }
        }
        #endregion
        #region Member And Family Plan
        public DravoDor.UI.Models.MemberInfo MyProfileInfo{set; get;} = null;
        private DravoDor.UI.Models.MemberDetail _MyProfileDetail = null;

        private bool _showAddMember = false;

        public DravoDor.UI.Models.MemberDetail MyProfileDetail
        {
            get { return _MyProfileDetail;  }
            // Precondition: the assigned value must not be null, because the setter reads its
            // nickname right after storing it; assigning MyName then pushes a change through
            // SetProperty.
            set { SetProperty(ref _MyProfileDetail, value); MyName = _MyProfileDetail.nickname;}
        }

        public bool ShowAddMember
        {
            get
            {
                if (DravoDor.Helper.Settings.Current.FamilyPlan == "-1" || DravoDor.Helper.Settings.Current.FamilyPlan == "0")
                    return false;
                else return false;
            }
            set { SetProperty(ref _showAddMember, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<DravoDor.UI.Models.MemberDetail> allFamilyMember = null;
        /// <summary>
        /// Starts as null and is replaced as a whole by ExecutePostMyFamilyPlanAsync when the
        /// server answers with code "0".
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DravoDor.UI.Models.MemberDetail> AllFamilyMember
        {
            get { return allFamilyMember; }
            set { SetProperty(ref allFamilyMember, value); }
        }
        #endregion
        #region Top Up
        public System.Collections.ObjectModel.ObservableCollection<DravoDor.Models.PackageDetail> allPackages = null;
        /// <summary>
        /// Starts as null and is replaced as a whole by ExecutePostAsync when the recharge list
        /// answers with code "0".
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DravoDor.Models.PackageDetail> AllPackages
        {
            get { return allPackages; }
            set { SetProperty(ref allPackages, value); }
        }
        #endregion
        #region Member Profile

        ICommand loadPostMyProfileCommand;
        /// <summary>
        /// Created on first read and cached in loadPostMyProfileCommand, so every binding gets the
        /// same instance; the command parameter is not passed on.
        /// </summary>
        public ICommand LoadPOSTMyProfileCommand => loadPostMyProfileCommand ??
    (loadPostMyProfileCommand = new Xamarin.Forms.Command(async (f) =>
        await ExecutePostMyProfileAsync(false)));

        /// <summary>
        /// Returns false only when IsBusy is already set, so a call made during a load does
        /// nothing. Every other path returns true, including HTTP, server and parsing failures, so
        /// the result tells whether the load ran, not whether it succeeded.
        /// </summary>
        public async Task<bool> ExecutePostMyProfileAsync(bool force = false)
        {
            if (IsBusy)
                return false;
            // The outer try catches setup failures, such as a malformed ServerUrl making the Uri
            // constructor throw, and drops them without an alert.
            try
            {
                IsBusy = true;
                // The using declaration disposes this client when control leaves the try block.
                using var client = new HttpClient();
                // Responses larger than 256000 bytes make the read fail, and the catch below shows
                // that failure as an alert.
                client.MaxResponseContentBufferSize = 256000;
                await Task.Delay(200);
                // The format argument fills no placeholder in this text, so the URI is ServerUrl
                // followed by the path.
                Uri uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/api/member/profile", string.Empty));
                // Only reqdata varies: it is a JSON object built by concatenation around
                // Settings.EFID, so EFID "A12" gives {"efid":"A12"}. The other four fields are the
                // same constants the other two requests send.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+ DravoDor.Helper.Settings.Current.EFID + "\"}"),
                });
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    // A non-success status falls through with no alert and no change of state.
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();

                        var jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<DravoDor.UI.Models.MemberInfo>(content);
                        // If the body deserializes to null, reading code throws, and if resdata is
                        // null, the MyProfileDetail setter throws. The inner catch shows either
                        // case as an alert, while any code other than "0" gives the generic Error
                        // alert instead.
                        if (jsonData.code == "0")
                        {
                            // The profile is set before settings are written, so MyName updates at
                            // once, while ElneTorCredit reads TotalAccount and refreshes on the
                            // message sent after the settings are saved.
                            MyProfileDetail = jsonData.resdata;
                            // Every resdata field is copied to Settings before any follow-up
                            // request runs, so the FamilyPlan test below sees the value the server
                            // just sent.
                            DravoDor.Helper.Settings.Current.FirstName = jsonData.resdata.firstName;
                            DravoDor.Helper.Settings.Current.LastName = jsonData.resdata.lastname;
                            DravoDor.Helper.Settings.Current.NickName = jsonData.resdata.nickname;
                            DravoDor.Helper.Settings.Current.Nationality = jsonData.resdata.nationality;
                            DravoDor.Helper.Settings.Current.NationalityName = jsonData.resdata.nationalityName;
                            DravoDor.Helper.Settings.Current.DOB = jsonData.resdata.birth;
                            DravoDor.Helper.Settings.Current.Sex = jsonData.resdata.sex;

                            DravoDor.Helper.Settings.Current.Avatar = jsonData.resdata.avatar;
                            DravoDor.Helper.Settings.Current.CertNo = jsonData.resdata.certNo;
                            DravoDor.Helper.Settings.Current.CertType = jsonData.resdata.certType;
                            DravoDor.Helper.Settings.Current.Deposit = jsonData.resdata.deposit;
                            DravoDor.Helper.Settings.Current.EmMobile = jsonData.resdata.emMobile;
                            DravoDor.Helper.Settings.Current.EmName = jsonData.resdata.emName;
                            DravoDor.Helper.Settings.Current.LCB = jsonData.resdata.lcb;
                            DravoDor.Helper.Settings.Current.RegTime = jsonData.resdata.regtime;
                            DravoDor.Helper.Settings.Current.TB = jsonData.resdata.tb;
                            DravoDor.Helper.Settings.Current.TotalAccount = jsonData.resdata.account;
                            DravoDor.Helper.Settings.Current.TotalCount = jsonData.resdata.totalCount;
                            DravoDor.Helper.Settings.Current.TotalKM = jsonData.resdata.totalKm;
                            DravoDor.Helper.Settings.Current.TotalMoney = jsonData.resdata.totalMoney;
                            DravoDor.Helper.Settings.Current.TotalRecharge = jsonData.resdata.totalRecharge;
                            DravoDor.Helper.Settings.Current.TotalTime = jsonData.resdata.totalTime;
                            DravoDor.Helper.Settings.Current.Mobile = jsonData.resdata.mobile;
                            DravoDor.Helper.Settings.Current.FamilyPlan = jsonData.resdata.familyplan;
                            DravoDor.Helper.Settings.Current.EnableLinkCredit = jsonData.resdata.enableLinkCredit;

                            DravoDor.Helper.Settings.Current.PaymentGateway = jsonData.resdata.payment_gateway;
                            DravoDor.Helper.Settings.Current.StripeCustomerID = jsonData.resdata.stripe_customerId;

                            ShowAddMember = !ShowAddMember;
                            // The message carries no payload, so listeners must read what they
                            // need from Settings.
                            MessagingService.Current.SendMessage("ElneTorCreditUpdated");
                            // The family list is fetched only when the stored FamilyPlan is
                            // exactly "-1"; for any other value AllFamilyMember keeps its earlier
                            // contents.
                            if (DravoDor.Helper.Settings.Current.FamilyPlan == "-1")
                            {
                                // The nested loads do not check IsBusy, so they run here even
                                // though this method set it, and each sets IsBusy back to false in
                                // its own finally when it finishes.
                                await ExecutePostMyFamilyPlanAsync(false);
                            }

                            // The package list is fetched after every profile response with code
                            // "0", whatever the family plan, and only after any family-plan
                            // request has completed.
                            await ExecutePostAsync(false);
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "My Profile",
                                Message = "Error",
                                Cancel = "OK"
                            });
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the post, the read, deserialization or the assignments above
                    // become an alert carrying the exception text, and the method still returns
                    // true.
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                    {
                        Title = "My Profile",
                        Message = "Error: " + ex.Message,
                        Cancel = "OK"
                    });
                }

            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs on every path after IsBusy was set, so the guard at the top clears even
                // when a request throws.
                IsBusy = false;
            }

            return true;
        }

        #endregion
        #region Family Plan

        ICommand loadPostMyFamilyPlanCommand;
        /// <summary>
        /// Cached the same way as the profile command, and it also ignores the command parameter.
        /// </summary>
        public ICommand LoadPOSTMyFamilyPlanCommand => loadPostMyFamilyPlanCommand ??
    (loadPostMyFamilyPlanCommand = new Xamarin.Forms.Command(async (f) =>
        await ExecutePostMyFamilyPlanAsync(false)));

        /// <summary>
        /// Unlike the profile load, this has no IsBusy guard, so it always runs and always returns
        /// true. A server code other than "0" shows an alert titled My Profile, while a non-success
        /// status shows nothing.
        /// </summary>
        public async Task<bool> ExecutePostMyFamilyPlanAsync(bool force = false)
        {
            try
            {
                IsBusy = true;
                var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;
                await Task.Delay(200);
                // As in the profile load, the URI is ServerUrl followed by the path, and the form
                // below differs only in its endpoint.
                Uri uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/api/member/familyPlan", string.Empty));
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+ DravoDor.Helper.Settings.Current.EFID + "\"}"),
                });
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();

                        var jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<DravoDor.UI.Models.FamilyPlanInfo>(content);
                        if (jsonData.code == "0")
                        {
                            // Replaces the collection reference instead of editing the existing
                            // collection, so bindings see a new instance.
                            AllFamilyMember = jsonData.resdata.list;

                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "My Profile",
                                Message = "Error",
                                Cancel = "OK"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed post, read or parse is reported with the exception text under the
                    // same My Profile title.
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                    {
                        Title = "My Profile",
                        Message = "Error: " + ex.Message,
                        Cancel = "OK"
                    });
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Clears IsBusy even when this runs nested inside the profile load, which is still
                // in progress at that point.
                IsBusy = false;
            }

            return true;
        }
        #endregion

        #region Link Credit Top Up  
        ICommand loadPostCommand;
        public ICommand LoadPOSTCommand => loadPostCommand ??
    (loadPostCommand = new Xamarin.Forms.Command(async (f) =>
        await ExecutePostAsync(false)));

        /// <summary>
        /// Gives no feedback: HTTP errors, a code other than "0" and exceptions all leave
        /// AllPackages as it was and show nothing, and true is returned on every path.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            try
            {
                IsBusy = true;
                var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;
                await Task.Delay(200);
                Uri uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/api/member/rechargeList", string.Empty));
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+ DravoDor.Helper.Settings.Current.EFID + "\"}"),
                });
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();

                        var jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<DravoDor.Models.AllPackageInfo>(content);
                        if (jsonData.code == "0")
                        {
                            // The server's list becomes the new AllPackages collection without any
                            // filtering or sorting here.
                            AllPackages = jsonData.resdata.list;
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
        #endregion

        #region ItemTapCommand
        ICommand itemTap;
        /// <summary>
        /// A parameter that is not a string becomes null through the as cast, and null matches no
        /// case below.
        /// </summary>
        public ICommand ItemTap => itemTap ??
            (itemTap = new Xamarin.Forms.Command(async (p) => await ExecuteItemTap(p as string)));

        /// <summary>
        /// Opens a page modally for the ids AddFamily and TopUp, wrapping each page in an
        /// ElneTorNavigationPage. Any other id, including null, does nothing, and true is returned
        /// either way.
        /// </summary>
        public async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "AddFamily":
                    var addNewFamilyPage = new DravoDor.Controls.ElneTorNavigationPage(new AddNewFamily("Add Family Member", true, true));
                    // The push is awaited, so the returned task completes after the page is
                    // pushed, not when it is closed.
                    await Navigation.PushModalAsync(addNewFamilyPage);
                    break;
                case "TopUp":
                    var topUpPage = new DravoDor.Controls.ElneTorNavigationPage(new TopUp("Top Up", true, true));
                    // Uses the same modal pattern as AddFamily, with the TopUp page inside its own
                    // navigation wrapper.
                    await Navigation.PushModalAsync(topUpPage);
                    break;
            }
            return true;
        }
        #endregion
    }
}
