/*
 * Runs a login screen. Taps reach ExecuteItemTap, which either opens modal pages or, when both
 * fields are filled, posts the credentials as a form to the server's login endpoint. A successful
 * login stores the returned efid, email and customer id in Settings.Current, then posts that efid
 * to the profile endpoint and copies the profile fields into Settings.Current too. Results reach
 * the UI only through MessagingService: alerts under "message", "loggedin" after a stored login,
 * and a credit-update message after a profile load. IsBusy keeps logins from overlapping, and the
 * profile call sets and clears the same flag.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.Models;
using DravoDor.ViewModels;
using FormsToolkit;
using DravoDor.Controls;
using Xamarin.Forms;
using DravoDor.Helper;
using DravoDor.UI.Models;
using DravoDor.UI.Views.Web;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DravoDor.Views.Login
{
    public class LoginViewModel : BaseViewModel
    {

        /// <summary>
        /// Starts empty rather than null, because the Login tap checks against string.Empty; a null
        /// value would pass that check and be sent as "".
        /// </summary>
        public string Username { get; set; } = "";

        public string Password { get; set; } = "";


        public LoginViewModel(INavigation navigation) : base(navigation)
        {
        }

        ICommand loadPostCommand;
        /// <summary>
        /// Created on first access and then cached; the command parameter is ignored and force is
        /// always false.
        /// </summary>
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async (f) => await ExecutePostAsync(false)));

        /// <summary>
        /// Returns false only when a call is already running; every other path returns true,
        /// whether or not the login worked, so callers must rely on the messages for the outcome.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {

            if (IsBusy)
                return false;

            try
            {

                IsBusy = true;

                // A new client for each call, disposed when the method exits through the using
                // declaration.
                using var client = new HttpClient();
                // A response body over 256000 bytes makes the request throw, which the inner catch
                // turns into an "Error: ..." alert.
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);
                // The format string has no placeholders, so the URI is simply Settings.ServerUrl
                // followed by /api/member/login.
                Uri uri = new Uri(string.Format(Settings.ServerUrl + $"/api/member/login", string.Empty));

                // The credentials go as a JSON string in reqdata. For example, Username "a" and
                // Password "b" give {"email":"a","password":"b"}, and the serializer escapes any
                // quotes in either value.
                var contentPost = new FormUrlEncodedContent(new[]
               {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "YOUR_SIGN"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { email = Username ?? "", password = Password ?? "" })),
                 });

                // Failures while sending, reading or deserializing land in this try's catch and
                // show the exception message. The outer catch only covers the setup steps before
                // this point.
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    // On a non-success status the body is not read, and only a generic "Error"
                    // alert is shown.
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        LoginInfo jsonData = JsonConvert.DeserializeObject<LoginInfo>(content);

                        // The server code is compared as the string "0"; for any other code the
                        // server's msg is shown after "Error: ".
                        if (jsonData.code == "0")
                        {
                            // A success code with an empty or null efid is treated as a failed
                            // login; only a non-empty efid is stored.
                            if (!string.IsNullOrEmpty(jsonData.resdata.efid))
                            {
                                // EFID must be stored before the profile call, because that
                                // request reads Settings.Current.EFID to build its body.
                                Settings.Current.EFID = jsonData.resdata.efid;
                                Settings.Current.Email = jsonData.resdata.email;
                                Settings.Current.CustomerID = jsonData.resdata.customerId;
                                try
                                {
                                    await ExecutePostMyProfileAsync(false);
                                }
                                catch (Exception ex)
                                {
                                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                                    {
                                        Title = "Login",
                                        Message = "Error Obtaining User Profile ",
                                        Cancel = "OK"
                                    });
                                }
                                // Sent once an efid is stored, even if the profile fetch failed.
                                // The nested profile call has already set IsBusy back to false by
                                // this point.
                                MessagingService.Current.SendMessage("loggedin");

                            }
                            else
                            {
                                MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                                {
                                    Title = "Login",
                                    Message = "There is some error logging in to your account. Please contact ElneTor for more info. Sorry for inconvenience caused.",
                                    Cancel = "OK"
                                });
                            }
                        }
                        else //end StatusCode 0
                        {
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Login",
                                Message = "Error: " + (jsonData.msg),
                                Cancel = "OK"
                            });
                        }
                    }
                    else
                    {
                        MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                        {
                            Title = "Login",
                            Message = "Error",
                            Cancel = "OK"
                        });
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "Login",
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
                // Runs on every path past the busy check, so the flag cannot stay set after an
                // exception.
                IsBusy = false;
            }

            return true;
        }


        /// <summary>
        /// Built lazily in the same way as LoadPOSTCommand, using the backing field declared below.
        /// </summary>
        public ICommand LoadPOSTMyProfileCommand => loadPostMyProfileCommand ?? (loadPostMyProfileCommand = new Command(async (f) => await ExecutePostMyProfileAsync(false)));

        /// <summary>
        /// Has no IsBusy check, so it runs even while a login is in progress. Its finally block
        /// clears the shared flag for the caller as well.
        /// </summary>
        public async Task<bool> ExecutePostMyProfileAsync(bool force = false)
        {

            try
            {

                IsBusy = true;

                using var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);
                Uri uri = new Uri(string.Format(Settings.ServerUrl + $"/api/member/profile", string.Empty));

                // The efid is joined into the JSON by string concatenation; a null EFID gives
                // {"efid":""}.
                var contentPost = new FormUrlEncodedContent(new[]
               {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "YOUR_SIGN"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + (Settings.Current.EFID) + "\"}"),
                 });

                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    // A non-success status has no else branch, so it leaves the settings unchanged
                    // and shows no alert.
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        MemberInfo jsonData = JsonConvert.DeserializeObject<MemberInfo>(content);

                    
                        if (jsonData.code == "0")
                        {

                            // If resdata is null, the first assignment throws and this catch
                            // swallows it. Fields assigned before a failure keep their new values,
                            // and the credit-update message is not sent.
                            try { 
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
                                Settings.Current.PaymentGateway = jsonData.resdata.payment_gateway;
                                Settings.Current.StripeCustomerID = jsonData.resdata.stripe_customerId;
                                // Sent only after every field above has been copied, so listeners
                                // always read a complete profile.
                                MessagingService.Current.SendMessage("ElneTorCreditUpdated");
                            }
                            catch (Exception ex)
                            {

                            }


                        }
                        else //end StatusCode 0
                        {
                            // A non-zero server code gives a generic alert titled "My Profile",
                            // with no server message.
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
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
                    // The title is "Login" even when the profile command runs on its own.
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "Login",
                        Message = "Error Obtaining User Profile ",
                        Cancel = "OK"
                    });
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



        ICommand loadPostMyProfileCommand;
        ICommand itemTap;
        /// <summary>
        /// The tap parameter is read as a string. A non-string gives null, which matches no case,
        /// so nothing happens.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async (p) => await ExecuteItemTap(p as string)));


        /// <summary>
        /// Picks the action from the id; always returns true, and unknown ids do nothing.
        /// </summary>
        async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {


                case "ForgotPassword":
                    // Each target page is wrapped in a navigation page and pushed modally over the
                    // login screen.
                    var ForgotPassword = new ElneTorNavigationPage(new ForgotPassword("Reset Password", true, true));
                    await Navigation.PushModalAsync(ForgotPassword);
                    break;

                case "Terms":
                    // The terms page loads a fixed path under Settings.ServerUrl, so it follows
                    // any change to the server address.
                    var Terms = new ElneTorNavigationPage(new BrowserPage("Terms & Conditions", Settings.ServerUrl + "/public/packageagreement.html"));
                    await Navigation.PushModalAsync(Terms);
                    break;


                case "Login":

                    // Only an empty string blocks the login here; whitespace-only values are sent
                    // to the server as they are.
                    if (Username != string.Empty && Password != string.Empty)
                    {
                        // The result is ignored, so a tap made while a login is running does
                        // nothing and shows no message.
                        await ExecutePostAsync(false);
                    }
                    else
                    {
                        MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                        {
                            Title = "Login",
                            Message = "Please fill up all the fields.",
                            Cancel = "OK"
                        });
                    }


                    break;


                case "Signup":

                    // The name is written out in full because, inside DravoDor.Views, the bare
                    // name Signup refers to the namespace DravoDor.Views.Signup rather than the
                    // page type.
                    var Signup = new ElneTorNavigationPage(new DravoDor.Views.Signup.Signup("Signup", true, true));
                    await Navigation.PushModalAsync(Signup);
                break;

            }

            return true;
        }

    }

}
