/*
 * Backs the My Account screen: it lists the account menu rows, tracks the active package name, and
 * loads the member profile from the server. The constructor subscribes to package updates and
 * seeds the menu. Settings supplies the starting package title and the efid used in the profile
 * request. A successful profile load fills MyProfileDetail, copies its fields into Settings, and
 * then broadcasts a credit-update message. Tapping a row opens the matching account page modally,
 * keyed by the row's id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using FormsToolkit;
using System;
using DravoDor.Services;
using DravoDor.UI.Models;
using DravoDor.ViewModels;
using DravoDor.Controls;

namespace DravoDor.UI.Views.Account
{
    /// <summary>
    /// Exposes the profile, package title and menu rows for binding. It also offers commands to
    /// reload the profile and to open account sub-pages.
    /// </summary>
    public class MyAccountViewModel : BaseViewModel
    {
        string _CurrentPackage;
        string _MyName;

        /// <summary>
        /// Menu rows shown under the account header. Each row's id is the key that ExecuteItemTap
        /// switches on.
        /// </summary>
        public ObservableCollection<MyAccountItem> AccountMore
        {
            get { return _AccountMore; }
            set
            {
                SetProperty(ref _AccountMore, value);
            }
        }
        ObservableCollection<MyAccountItem> _AccountMore = null;

        public string CurrentPackage
        {
            get { return _CurrentPackage; }
            set
            {
                SetProperty(ref _CurrentPackage, value);
            }
        }

        /// <summary>
        /// The getter works it out from MyProfileDetail instead of returning the backing field. For
        /// example, a nickname of "ann" reads as "ANN", and with no profile loaded it reads as an
        /// empty string.
        /// </summary>
        public string MyName
        {
            get
            {
                if(MyProfileDetail != null)
                {
                    return MyProfileDetail.nickname.ToUpper();
                }
                return "";
            }
            set
            {
                SetProperty(ref _MyName, value);
            }
        }
        public MemberInfo MyProfileInfo { get; set; } = null;



        MemberDetail _MyProfileDetail = null;

        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string Username { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string Password { get; set; } = "";
        public string ConfirmPassword { get; set; } = "";
        public string Country { get; set; } = "";

        ICommand loadPostMyProfileCommand;

        ICommand itemTap;
        /// <summary>
        /// Sets up the package subscription and the menu rows, then takes the initial package title
        /// from Settings.
        /// </summary>
        public MyAccountViewModel(INavigation navigation) : base(navigation)
        {
                        
            // Unsubscribing first keeps handlers for this message from piling up each time the
            // view model is created again.
            MessagingService.Current.Unsubscribe<DravoDor.Views.Main.MenuPageInfo>("ActivePackageUpdated");
            MessagingService.Current.Subscribe<DravoDor.Views.Main.MenuPageInfo>("ActivePackageUpdated", (service, info) =>
            {
                // Each ActivePackageUpdated message overwrites CurrentPackage with the sender's
                // ActivePackage.
                CurrentPackage = info.ActivePackage;
            });

            // The rows are listed in display order, with ids 0, 3 and 1. These ids must match the
            // cases in ExecuteItemTap, not the row position.
            AccountMore = new ObservableCollection<MyAccountItem>() {
                new MyAccountItem() {id = "0", Title1 = "View My Profile", Title3 = ">"},
               new MyAccountItem() {id = "3", Title1 = "My Emergency Contact", Title3 = ">"},
                    new MyAccountItem() {id = "1", Title1 = "Change Password", Title3 = ">"}
                    };

            
            // Runs after the subscription, so the stored title is the starting value until an
            // update message arrives.
            CurrentPackage = DravoDor.Helper.Settings.Current.CurrentActivePackageTitle;
        }

        public MemberDetail MyProfileDetail
        {
            get
            {
                return _MyProfileDetail;
            }
            set
            {
                SetProperty(ref _MyProfileDetail, value);

                // Copies the nickname into the MyName backing field. The MyName getter still reads
                // from this property and uppercases it.
                MyName = _MyProfileDetail.nickname;
            }
        }


        /// <summary>
        /// The command is created on first access and cached in loadPostMyProfileCommand. It
        /// ignores the command parameter.
        /// </summary>
        public ICommand LoadPOSTMyProfileCommand => loadPostMyProfileCommand ?? (loadPostMyProfileCommand = new Command(async (f) => await ExecutePostMyProfileAsync()));
        /// <summary>
        /// Returns false only when a load is already running. Otherwise it returns true once the
        /// attempt ends, whether or not the profile was loaded.
        /// </summary>
        public async Task<bool> ExecutePostMyProfileAsync(bool force = false)
        {
            // The busy guard keeps a second tap from starting an overlapping request while one is
            // in flight.
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;
                using var client = new System.Net.Http.HttpClient();
                // The limit is 256000 bytes. A larger response makes the read throw, and the inner
                // catch ends the load with an alert.
                client.MaxResponseContentBufferSize = 256000;
                // Waits 200 ms before building the request.
                await Task.Delay(200);
                // The form fields are sent as application/x-www-form-urlencoded. reqdata is a JSON
                // object string built by concatenation, holding only the stored efid.
                var contentPost = new System.Net.Http.FormUrlEncodedContent(new[]
                                            {
                    new KeyValuePair<string, string>("pid", "YOUR_PID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + DravoDor.Helper.Settings.Current.EFID + "\"}")
                                            });
                // The format string has no placeholders, so the result is ServerUrl followed by
                // /api/member/profile. Exceptions thrown here fall outside the inner try and only
                // reach the debug output.
                Uri uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/api/member/profile", string.Empty));

                // Request and parse errors stop here with an alert. The finally block still
                // clears IsBusy.
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    // A non-success HTTP status skips parsing, shows no alert and leaves the
                    // stored profile unchanged.
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        var jsonData = Newtonsoft.Json.JsonConvert.DeserializeObject<MemberInfo>(content);

                        // A code of "0" is the server's success value. Any other code shows a
                        // generic error alert and keeps the current profile.
                        if (jsonData.code == "0")
                        {
                            // The view model's profile is set before Settings is updated, so the
                            // bound UI changes first.
                            MyProfileDetail = jsonData.resdata;

                            // The stored Settings values keep the latest profile for other screens
                            // to read. Each one is overwritten with whatever the response holds.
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
                            DravoDor.Helper.Settings.Current.PaymentGateway = jsonData.resdata.payment_gateway;
                            DravoDor.Helper.Settings.Current.StripeCustomerID = jsonData.resdata.stripe_customerId;

                            // Sent only after every Settings field is written, so listeners that
                            // read Settings on this message see the new values.
                            MessagingService.Current.SendMessage("ElneTorCreditUpdated");
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert()
                            {
                                Title = "My Profile",
                                Message = "Error",
                                Cancel = "OK"
                            });
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert()
                    {
                        Title = "My Profile",
                        Message = "Error: " + ex.Message,
                        Cancel = "OK"
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try and writes them only to the debug output,
                // with no user alert.
                Debug.WriteLine(@"				ERROR {0}", ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
            return true;
        }



        /// <summary>
        /// The command casts its parameter with "as string". A non-string parameter becomes null,
        /// matches no case, and does nothing.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async (p) => await ExecuteItemTap(p as string)));
        /// <summary>
        /// Each known id wraps its page in an ElneTorNavigationPage and pushes it modally. Unknown
        /// ids fall through and still return true.
        /// </summary>
        public async Task<bool> ExecuteItemTap(string id)
        {

            switch (id)
            {
                case "0":
                    ElneTorNavigationPage MyProfile = new ElneTorNavigationPage(new DravoDor.Views.Account.MyProfile("My Profile", true, true));

                    await Navigation.PushModalAsync(MyProfile);
                    break;
                case "1":
                    ElneTorNavigationPage EditPassword = new ElneTorNavigationPage(new Views.Account.EditPassword("Change Password", true, true));
                    await Navigation.PushModalAsync(EditPassword);
                    break;
                case "3":
                    ElneTorNavigationPage EmergencyContact = new ElneTorNavigationPage(new Views.Account.MyEmergencyContact("My Emergency Contact", true, true));
                    await Navigation.PushModalAsync(EmergencyContact);
                    break;
            }


            return true;
        }
    }

    /// <summary>
    /// Row data for the account menu list. It has a main title line and two optional sub-lines,
    /// whose visibility and row height are worked out from their titles.
    /// </summary>
    public class MyAccountItem : DravoDor.Models.BaseDataObject
    {



        public string id
        {
            get;
            set;
        }

        public string Title1
        {
            get;
            set;
        }

        public string Title2
        {
            get;
            set;
        } = "";

        public string Title3
        {
            get;
            set;
        } = "";

        public string ImageIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Always returns an empty string. It has no setter.
        /// </summary>
        public string ImageURL
        {
            get
            {
                return "";
            }

        }
        public string Sub1Title1
        {
            get;
            set;
        } = "";

        public string Sub1Title2
        {
            get;
            set;
        } = "";
        public string Sub1Title3
        {
            get;
            set;
        } = "";

        /// <summary>
        /// True when any of the three Sub1 titles differs from "". A null title counts as different
        /// from "", so it also makes the sub-line visible.
        /// </summary>
        public bool Sub1Visible
        {
            get
            {
                if (Sub1Title1 == "" && Sub1Title2 == "" && Sub1Title3 == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }


            }
            //false : collapse    , true : visible

        }

        public string Sub2Title1
        {
            get;
            set;
        } = "";

        public string Sub2Title2
        {
            get;
            set;
        } = "";
        public string Sub2Title3
        {
            get;
            set;
        } = "";

        /// <summary>
        /// Follows the same rule as Sub1Visible, applied to the three Sub2 titles.
        /// </summary>
        public bool Sub2Visible
        {
            get
            {

                if (Sub2Title1 == "" && Sub2Title2 == "" && Sub2Title3 == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
            //false : collapse    , true : visible

        }

        /// <summary>
        /// The height grows with the visible sub-lines: 40 with none, 70 with one, and 90 with
        /// both. The value is returned as a string.
        /// </summary>
        public string RowHeight
        {
            get
            {
                if (Sub1Visible)
                {
                    if (Sub2Visible)
                    {
                        return "90";
                    }
                    else
                    {
                        return "70";
                    }
                }
                else
                {
                    if (Sub2Visible)
                    {
                        return "70";
                    }
                    else
                    {
                        return "40";
                    }
                }
            }

        }



    }

    
}
