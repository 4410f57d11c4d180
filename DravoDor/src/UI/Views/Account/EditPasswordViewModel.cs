/*
 * Backs a password-change screen: three bound text fields hold the current, new and confirmation
 * passwords, and tapped controls send an id string to ExecuteItemTap. The "ChangePassword" id
 * checks that every field is filled and that the new and confirmation values match, and only then
 * calls ExecutePostAsync. That method posts the member's EFID with the current and new password as
 * form-encoded data to the server's changePwd endpoint. A reply whose code is "0" closes the modal
 * page, while other replies, HTTP failures and exceptions raise an alert through MessagingService
 * under the "message" key. IsBusy, shared with the base view model, stops a second post from
 * starting while one is running.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.Helper;
using DravoDor.ViewModels;
using Xamarin.Forms;
using Newtonsoft.Json;
using DravoDor.UI.Models;
using FormsToolkit;


namespace DravoDor.UI.Views.Account
{
    public class EditPasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// Both command fields start null and are filled on first access of LoadPOSTCommand and
        /// ItemTap, so each property then keeps returning the same Command instance.
        /// </summary>
        ICommand loadPostCommand;
        ICommand itemTap;

        private string _SignupCaption = "Thank you for signing up with ElneTor. Please complete the registration by filling your user info below.";

        public string SignupCaption
        {
            get { return _SignupCaption; }
            set { this.SetProperty(ref _SignupCaption, value); }
        }

        public bool FirstTimeSignup { get; set; }

        /// <summary>
        /// The password fields start as empty strings because ExecuteItemTap compares them with
        /// string.Empty to find unfilled fields.
        /// </summary>
        private string _CurrentPassword = "";

        public string CurrentPassword
        {
            get { return _CurrentPassword; }
            set { this.SetProperty(ref _CurrentPassword, value); }
        }

        private string _NewPassword = "";

        public string NewPassword
        {
            get { return _NewPassword; }
            set { this.SetProperty(ref _NewPassword, value); }
        }

        private string _ConfirmPaswword = "";

        public string ConfirmPaswword
        {
            get { return _ConfirmPaswword; }
            set { this.SetProperty(ref _ConfirmPaswword, value); }
        }

        private MemberDetail _MyProfileDetail = null;

        public MemberDetail MyProfileDetail
        {
            get { return _MyProfileDetail; }
            set { this.SetProperty(ref _MyProfileDetail, value); }
        }


        public EditPasswordViewModel(INavigation navigation) : base (navigation)
        {
            if (FirstTimeSignup == false)
            {
                SignupCaption = "Please edit your particular here. ";
            }
        }


        /// <summary>
        /// The command ignores its parameter and calls ExecutePostAsync with force left at false.
        /// </summary>
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async f => await ExecutePostAsync()));

        /// <summary>
        /// Returns false only when a post is already running; every other path returns true,
        /// including server errors and exceptions, so the result says whether a request was
        /// attempted, not whether the password changed.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                // Responses over 256000 bytes make the read throw, which the catch below shows as
                // an alert.
                using var client = new HttpClient { MaxResponseContentBufferSize = 256000 };
                await Task.Delay(200);

                // Appends the endpoint path to Settings.ServerUrl; the path has no format
                // placeholder, so the string.Empty argument fills nothing.
                Uri uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/changePwd", string.Empty));
                // Only the current and new passwords are sent, inside reqdata as one JSON string
                // such as {"efid":...,"password":...,"newPassword":...}; ConfirmPaswword is
                // checked locally and never leaves the device.
                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                        new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                        new KeyValuePair<string, string>("sign", "111"),
                        new KeyValuePair<string, string>("opentime", "1476253810"),
                        new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new
                        {
                            efid = Settings.Current.EFID,
                            password = CurrentPassword,
                            newPassword = NewPassword
                        }))
                });

                try
                {
                    // Network errors and timeouts throw here and reach the inner catch, which puts
                    // the exception message in the alert.
                    var response = await client.PostAsync(uri, contentPost);
                    // A non-success status keeps the screen open with an error alert.
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // A body that cannot be read as ChangePasswordInfo throws here and also
                        // reaches the inner catch.
                        var jsonData = JsonConvert.DeserializeObject<ChangePasswordInfo>(content);
                        // The code is compared as text, so only the exact string "0" counts as
                        // success; any other code shows the server's msg to the user.
                        if (jsonData.code == "0")
                        {
                            await Navigation.PopModalAsync();
                        }
                        else
                        {
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Change Password",
                                Message = "Error: " + jsonData.msg,
                                Cancel = "OK"
                            });
                        }
                    }
                    else
                    {
                        MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                        {
                            Title = "Change Password",
                            Message = "Error",
                            Cancel = "OK"
                        });
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "Change Password",
                        Message = "Error: " + ex.Message,
                        Cancel = "OK"
                    });
                }
            }

            catch (Exception)
            {
                //Ignore
            }
            finally
            {
                // IsBusy is reset in finally so that, after a success, a failure or an exception,
                // the next tap can post again.
                IsBusy = false;
            }

            return true;
        }


        #region "Button Event on Click"

        /// <summary>
        /// The parameter is cast with "as", so a parameter that is not a string becomes null and
        /// matches no case in the switch.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async p => await ExecuteItemTap(p as string)));

        private async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "ChangePassword":
                    // Whitespace-only values are not empty strings, so they pass this check.
                    if (CurrentPassword != string.Empty && NewPassword != string.Empty && ConfirmPaswword != string.Empty)
                    {
                        // The comparison is ordinal and case-sensitive, so "Abc" and "abc" count
                        // as a mismatch.
                        if (NewPassword != ConfirmPaswword)
                        {
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Edit Password",
                                Message = "Please ensure new password and confirm password is the same.",
                                Cancel = "OK"
                            });
                        }
                        else
                        {
                            // The returned bool is not used here; the user learns the outcome only
                            // from an alert or from the modal page closing.
                            await ExecutePostAsync();
                        }
                    }
                    else
                    {
                        MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                        {
                            Title = "Edit Password",
                            Message = "Please fill up all the fields.",
                            Cancel = "OK"
                        });
                    }
                    break;

                case "Terms":
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "In Progress",
                        Message = "Pages in progress.",
                        Cancel = "OK"
                    });
                    break;
            }

            // Returns true for every id, including ids that match no case, so callers cannot tell
            // which branch ran.
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Holds the changePwd reply as JsonConvert reads it: code decides success and msg is shown in
    /// the error alert, while debugmsg is read nowhere in this file.
    /// </summary>
    public class ChangePasswordInfo : DravoDor.Models.BaseDataObject
    {
        public ChangePasswordInfo()
        {
        }

        public string code { get; set; }
        public string msg { get; set; }
        public string debugmsg { get; set; }
    }
}
