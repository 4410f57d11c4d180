/*
 * Fetches the signed-in member's profile from the server, exposes it for binding and copies its
 * fields into the app-wide Settings store. ExecutePostMyProfileAsync posts a form with the account
 * efid. When the reply code is "0", it sets MyProfileDetail, writes Settings, broadcasts a credit
 * refresh message and, for FamilyPlan "-1", awaits the family plan request. Both requests share
 * the IsBusy flag, and errors reach the user as MessagingService alerts. ItemTap opens the edit
 * profile page modally.
 */
using System;
using System.Threading.Tasks;
using FormsToolkit;
using DravoDor.Helper;
using DravoDor.Services;
using DravoDor.UI.Models;
using DravoDor.UI.Views.Account;
using DravoDor.ViewModels;
using DravoDor.Views;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DravoDor.Views.Account
{
    /// <summary>
    /// Extends BaseViewModel, which supplies the IsBusy flag and the Navigation used for modal
    /// pages here.
    /// </summary>
    public class MyProfileViewModel : BaseViewModel
    {
        public DravoDor.UI.Models.MemberInfo MyProfileInfo { get; set; } = null;
         DravoDor.UI.Models.MemberDetail _MyProfileDetail = null;

        /// <summary>
        /// These form fields start empty and are plain auto-properties, so setting them raises no
        /// change notification.
        /// </summary>
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Username { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string Password { get; set; } = "";
        public string ConfirmPassword { get; set; } = "";
        public string Country { get; set; } = "";

        public MyProfileViewModel(INavigation navigation) : base(navigation)
        {

        }

        /// <summary>
        /// Goes through SetProperty so that views bound to it are notified when a fetched profile
        /// replaces the old one.
        /// </summary>
        public DravoDor.UI.Models.MemberDetail MyProfileDetail
        {
            get { return _MyProfileDetail; }
            set
            {
                SetProperty(ref _MyProfileDetail, value);
            }
        }

        /// <summary>
        /// Backing fields for the lazily created commands below; each command is built once, on
        /// first read.
        /// </summary>
        System.Windows.Input.ICommand loadPostMyProfileCommand = null;
        System.Windows.Input.ICommand loadPostMyFamilyPlanCommand = null;

        /// <summary>
        /// Wraps the fetch in a Command so a view can trigger it; the returned bool is discarded.
        /// </summary>
        public System.Windows.Input.ICommand LoadPOSTMyProfileCommand =>
           loadPostMyProfileCommand ?? (loadPostMyProfileCommand = new Command(async (f) => await ExecutePostMyProfileAsync(false)));

        /// <summary>
        /// Returns false without sending a request when another call already holds IsBusy.
        /// Otherwise it returns true, whether or not the fetch succeeded; force is not read.
        /// </summary>
        public async Task<bool> ExecutePostMyProfileAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;
                using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                // Caps the buffered reply at 256,000 bytes; a larger body makes the request fail
                // and lands in the inner catch as an alert.
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);

                // string.Format has no placeholders here, so the URI is just ServerUrl followed by
                // the profile path.
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/profile", string.Empty));
                // reqdata carries a small JSON object, built by concatenation, holding the current
                // account's efid; for example, efid "42" gives {"efid":"42"}.
                var contentPost = new System.Net.Http.FormUrlEncodedContent(new[] 
                    {
                        new System.Collections.Generic.KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                        new System.Collections.Generic.KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                        new System.Collections.Generic.KeyValuePair<string, string>("sign", "111"),
                        new System.Collections.Generic.KeyValuePair<string, string>("opentime", "1476253810"),
                        new System.Collections.Generic.KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + Settings.Current.EFID + "\"}"),
                    });

                try
                {
                    var response = await client.PostAsync(uri, contentPost);

                    // A non-success HTTP status falls through with no alert, and the method still
                    // returns true.
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // Deserializes into UI.Models.MemberInfo, whose code field decides success
                        // below.
                        var jsonData = JsonConvert.DeserializeObject<MemberInfo>(content);

                        // validate code
                        if (jsonData.code == "0")
                        {
                            // display profile data
                            MyProfileDetail = jsonData.resdata;

                            // Mirrors the profile into Settings.Current before the message below
                            // is sent, so code reacting to that message reads the new values.
                            Settings.Current.FirstName = jsonData.resdata.firstName;
                            Settings.Current.LastName = jsonData.resdata.lastname;
                            Settings.Current.NickName = jsonData.resdata.nickname;

                            Settings.Current.Nationality = jsonData.resdata.nationality;
                            Settings.Current.NationalityName = jsonData.resdata.nationalityName;

                            Settings.Current.DOB = jsonData.resdata.birth;
                            Settings.Current.Sex = jsonData.resdata.sex;
                            Settings.Current.Avatar = jsonData.resdata.avatar;

                            Settings.Current.CertNo = jsonData.resdata.certNo;
                            Settings.Current.CertType = jsonData.resdata.certType;

                            Settings.Current.Deposit = jsonData.resdata.deposit;

                            Settings.Current.EmMobile = jsonData.resdata.emMobile;
                            Settings.Current.EmName = jsonData.resdata.emName;

                            Settings.Current.LCB = jsonData.resdata.lcb;
                            Settings.Current.RegTime = jsonData.resdata.regtime;
                            Settings.Current.TB = jsonData.resdata.tb;

                            Settings.Current.TotalAccount = jsonData.resdata.account;
                            Settings.Current.TotalCount = jsonData.resdata.totalCount;

                            Settings.Current.TotalKM = jsonData.resdata.totalKm;
                            Settings.Current.TotalMoney = jsonData.resdata.totalMoney;
                            Settings.Current.TotalRecharge = jsonData.resdata.totalRecharge;
                            Settings.Current.TotalTime = jsonData.resdata.totalTime;

                            Settings.Current.Mobile = jsonData.resdata.mobile;

                            Settings.Current.FamilyPlan = jsonData.resdata.familyplan;
                            Settings.Current.EnableLinkCredit = jsonData.resdata.enableLinkCredit;

                            Settings.Current.PaymentGateway = jsonData.resdata.payment_gateway;

                            Settings.Current.StripeCustomerID = jsonData.resdata.stripe_customerId;

                            //  Refresh ElneTorCredit
                            MessagingService.Current.SendMessage("ElneTorCreditUpdated");

                            // A FamilyPlan value of "-1" chains into the family plan request,
                            // awaited while IsBusy is still true. That method has no IsBusy check,
                            // so it runs anyway, and its own finally sets IsBusy to false before
                            // this method's finally runs.
                            if (DravoDor.Helper.Settings.Current.FamilyPlan == "-1")
                            {
                                await ExecutePostMyFamilyPlanAsync();
                            }
                        }
                        else
                        {
                            // Message wrong entry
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
                    // Network failures, an oversized reply and JSON errors surface here as an
                    // alert with the exception message. So does a null reply or null resdata,
                    // which throws when its fields are read.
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
                // Clears IsBusy on every path so that the next command can run.
                IsBusy = false;
            }

            return true;
        }

        /// <summary>
        /// Command wrapper for the family plan request, which can also be started from the profile
        /// fetch above.
        /// </summary>
        public System.Windows.Input.ICommand LoadPOSTMyFamilyPlanCommand =>
            loadPostMyFamilyPlanCommand ?? (loadPostMyFamilyPlanCommand = new Command(async (f) => await ExecutePostMyFamilyPlanAsync(false)));

        /// <summary>
        /// Has no IsBusy check of its own and always returns true; force is not read.
        /// </summary>
        public async Task<bool> ExecutePostMyFamilyPlanAsync(bool force = false)
        {
            try
            {
                IsBusy = true;
                using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);

                // Same request shape as the profile call, sent to the familyPlan path with the
                // same efid payload.
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/familyPlan", string.Empty));
                var contentPost = new System.Net.Http.FormUrlEncodedContent(new[] 
                    {
                        new System.Collections.Generic.KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                        new System.Collections.Generic.KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                        new System.Collections.Generic.KeyValuePair<string, string>("sign", "111"),
                        new System.Collections.Generic.KeyValuePair<string, string>("opentime", "1476253810"),
                        new System.Collections.Generic.KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + Settings.Current.EFID + "\"}"),
                    });

                try
                {
                    var response = await client.PostAsync(uri, contentPost);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        var jsonData = JsonConvert.DeserializeObject<FamilyPlanInfo>(content);

                        // validate code
                        if (jsonData.code == "0")
                        {
                            // display my family plan data
                            FamilyPlanDetail MyFamilyPlanDetail = jsonData.resdata;

                            foreach (var m in MyFamilyPlanDetail.list)
                            {
                                var strName = m.firstName + " " + m.lastname;
                            }
                        }
                        else
                        {
                            // Message wrong entry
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
                    // Any exception from the request, including a null resdata or list, is shown
                    // as an alert under the My Profile title.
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
                // Resets IsBusy even when called from the profile fetch, so the flag is already
                // false before that caller finishes.
                IsBusy = false;
            }

            return true;
        }

        /// <summary>
        /// Lazily created tap command. The parameter is cast with as string, so a non-string
        /// parameter becomes null and matches no case.
        /// </summary>
        System.Windows.Input.ICommand itemTap = null;

        public System.Windows.Input.ICommand ItemTap =>
            itemTap ?? (itemTap = new Command(async (p) => await ExecuteItemTap(p as string)));


        /// <summary>
        /// Only "Edit" does anything: it wraps an EditProfile page for the current MyProfileDetail
        /// in the app's navigation page and pushes it modally. Other ids return true without
        /// navigating.
        /// </summary>
        private async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "Edit":
                    var EditProfile = new DravoDor.Controls.ElneTorNavigationPage(new EditProfile(false, MyProfileDetail, "Edit My Profile", true, true));
                    await Navigation.PushModalAsync(EditProfile);
                    break;
            }
            return true;
        }
    }
}
