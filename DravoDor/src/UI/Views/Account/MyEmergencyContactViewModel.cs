/*
 * Edits the signed-in member's emergency contact. The constructor fills the fields from saved
 * settings. The Update tap checks that name and mobile are non-empty, then ExecutePostAsync sends
 * the whole profile to the editProfile endpoint; the profile comes mostly from settings plus the
 * emergency fields. Only a reply with code "0" writes the new name and mobile back to settings and
 * closes the modal. Every other outcome raises a "message" alert through MessagingService and
 * leaves settings untouched, and IsBusy stops posts from overlapping.
 */
using FormsToolkit;
using DravoDor.ViewModels;
using DravoDor.UI.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DravoDor.UI.Views.Account
{
    /// <summary>
    /// VM Edit emergency contact.
    /// </summary>
    public class MyEmergencyContactViewModel : BaseViewModel
    {
        public MyEmergencyContactViewModel(INavigation navigation) : base(navigation)
        {
            EmFirstName = DravoDor.Helper.Settings.Current.EmName;
            EmMobile = DravoDor.Helper.Settings.Current.EmMobile;
        }

        #region Property

        string _SignupCaption = "Emergency contact information are important for ride safety and requirement for insurance coverage (purchase separately).";
        public string SignupCaption { get { return _SignupCaption; } set { SetProperty(ref _SignupCaption, value); } }
        public bool FirstTimeSignup { get; set; }

        string _EmFirstName = "";
        public string EmFirstName { get { return _EmFirstName; } set { SetProperty(ref _EmFirstName, value); } }
        string _EmLastName = "";
        public string EmLastName { get { return _EmLastName; } set { SetProperty(ref _EmLastName, value); } }
        string _EmMobile = "";
        public string EmMobile { get { return _EmMobile; } set { SetProperty(ref _EmMobile, value); } }

        MemberDetail _MyProfileDetail = null;
        public MemberDetail MyProfileDetail { get { return _MyProfileDetail; } set { SetProperty(ref _MyProfileDetail, value); } }
        #endregion

        #region Method

        ICommand loadPostCommand;
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async (f) => await ExecutePostAsync()));
        /// <summary>
        /// Returns false only when a post is already running, otherwise true whether or not the
        /// server accepted the change, so the result does not signal success.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            if (IsBusy) return false;

            try
            {
                IsBusy = true;
                using var client = new System.Net.Http.HttpClient();
                // Caps the buffered reply at 256000 bytes; a larger reply makes the request fail
                // and surfaces in the inner catch as an error alert.
                client.MaxResponseContentBufferSize = 256000;
                await Task.Delay(200);
                var uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/api/member/editProfile", string.Empty));

                // The form-encoded body holds the pid, pid2, sign and opentime fields plus
                // reqdata, a JSON object. Settings values fall back to "" when null, but nickname
                // is joined without a fallback, so with both names null it becomes a single space.
                var contentPost = new System.Net.Http.FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid","YOUR_PID"),
                    new KeyValuePair<string, string>("pid2","YOUR_PID"),
                    new KeyValuePair<string, string>("sign","111"),
                    new KeyValuePair<string, string>("opentime","1476253810"),//timest
                    new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { efid = DravoDor.Helper.Settings.Current.EFID ?? "", emName = EmFirstName ?? "", emMobile = EmMobile ?? "", sex = DravoDor.Helper.Settings.Current.Sex ?? "", nickname = DravoDor.Helper.Settings.Current.FirstName + " " + DravoDor.Helper.Settings.Current.LastName, nationality = DravoDor.Helper.Settings.Current.Nationality ?? "", birth = DravoDor.Helper.Settings.Current.DOB ?? "", certType = DravoDor.Helper.Settings.Current.CertType ?? "", certNo = DravoDor.Helper.Settings.Current.CertNo ?? "", firtname = DravoDor.Helper.Settings.Current.FirstName ?? "", lastname = DravoDor.Helper.Settings.Current.LastName ?? "", mobile = DravoDor.Helper.Settings.Current.Mobile ?? "" }))
                }
                );
                
                try {
                    // Network failures and the buffer limit throw here, and the catch below turns
                    // them into an alert showing the exception message.
                    HttpResponseMessage response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        // The reply is read as SignupInfo, and only its code is checked.
                        SignupInfo jsonData = JsonConvert.DeserializeObject<SignupInfo>(content);
                        if (jsonData.code == "0")
                        {
                            // Settings change only after the server accepts and before the modal
                            // closes, so the next time this page opens, the constructor shows the
                            // saved values.
                            DravoDor.Helper.Settings.Current.EmName = EmFirstName;
                            DravoDor.Helper.Settings.Current.EmMobile = EmMobile;
                            // Assumes this view model's page is shown as a modal, since this pops
                            // the top modal page.
                            await Navigation.PopModalAsync();
                        }
                        else
                        {
                            // A rejected request gets the same generic alert as an HTTP error; the
                            // server's msg is not shown.
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Edit Profile",
                                Message = "Error",
                                Cancel = "OK"
                            });
                        }
                    }
                    else
                    {
                        MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                        {
                            Title = "Edit Profile",
                            Message = "Error",
                            Cancel = "OK"
                        });
                    }
                }
                catch (Exception e)
                {
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "Edit Profile",
                        Message = "Error: " + e.Message,
                        Cancel = "OK"
                    });
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                // Clears the guard on every path out of the try, so a failed post does not block
                // later taps.
                IsBusy = false;
            }
            return true;
        }


        ICommand itemTap;
        /// <summary>
        /// Cached on first read; the tap's string parameter picks the action, and unknown strings
        /// do nothing.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async p => await ExecuteItemTap(p as string)));
        async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "Update":
                    // Only the empty string is rejected; a null field passes and is sent as ""
                    // through the fallbacks in the request.
                    if ((EmFirstName != string.Empty) && (EmMobile != string.Empty))
                    {
                        await ExecutePostAsync();
                    }
                    else
                    {
                        MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                        {
                            Title = "Edit Emergency Contact",
                            Message = "Please fill up all the fields.",
                            Cancel = "OK"
                        });
                    }
                    break;
                case "Terms":
                    // Shows a placeholder alert only; no page opens.
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "In Progress",
                        Message = "Pages in progress.",
                        Cancel = "OK"
                    });
                    break;
            }
            return true;
        }
        #endregion

    }
}
