/*
 * Collects registration details and posts them to the register endpoint. ItemTap drives the page.
 * "Country" shows a picker built from the saved countries and maps the chosen name to CountryCode
 * and CertType, and "Terms" opens the agreement page. "Signup" checks the fields before calling
 * ExecutePostAsync. A reply with code "0" stores the returned ids in settings and broadcasts
 * "SignedUp", any failure raises a "message" alert, and IsBusy keeps posts from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using DravoDor.Controls;
using DravoDor.Helper;
using DravoDor.UI.Models;
using DravoDor.UI.Views.Web;
using FormsToolkit;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DravoDor.ViewModels.Signup
{
    public class SignupViewModel : BaseViewModel
    {
        public SignupViewModel(INavigation navigation) : base(navigation)
        {
        }

        private string _FirstName = "";
        public string FirstName
        {
            get { return _FirstName; }
            set { SetProperty(ref _FirstName, value); }
        }

        private string _LastName = "";
        public string LastName
        {
            get { return _LastName; }
            set { SetProperty(ref _LastName, value); }
        }

        private string _Username = "";
        public string Username
        {
            get { return _Username; }
            set { SetProperty(ref _Username, value); }
        }

        private string _Password = "";
        public string Password
        {
            get { return _Password; }
            set { SetProperty(ref _Password, value); }
        }

        private string _ConfirmPassword = "";
        public string ConfirmPassword
        {
            get { return _ConfirmPassword; }
            set { SetProperty(ref _ConfirmPassword, value); }
        }

        private string _Mobile = "";
        public string Mobile
        {
            get { return _Mobile; }
            set { SetProperty(ref _Mobile, value); }
        }

        private string _Identification = "";
        public string Identification
        {
            get { return _Identification; }
            set { SetProperty(ref _Identification, value); }
        }

        /// <summary>
        /// Stays "0" until a country is picked; the picker then sets it to "1" or "2".
        /// </summary>
        public string CertType { get; set; } = "0";

        private string _Country = "";
        public string Country
        {
            get { return _Country; }
            set { SetProperty(ref _Country, value); }
        }

        /// <summary>
        /// Sent as nationality; the picker replaces it with the chosen country's id.
        /// </summary>
        public string CountryCode { get; set; } = "4939";

        /// <summary>
        /// Returns false only when a post is already running, and true otherwise, even when
        /// registration failed.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                var client = new HttpClient();
                // Caps the buffered reply at 256000 bytes; a larger reply fails the request and
                // reaches the inner catch.
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);
                Uri uri = new Uri(string.Format(Settings.ServerUrl + $"/api/member/register", string.Empty));

                // reqdata carries the form fields as JSON, with Username sent as email and
                // CountryCode as nationality; null fields become "".
                var contentPost = new FormUrlEncodedContent(new[]
               {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "YOUR_SIGN"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { firstName = FirstName ?? "", lastName = LastName ?? "", email = Username ?? "", password = Password ?? "", mobile = Mobile ?? "", nationality = CountryCode ?? "", certType = CertType ?? "", certNo = Identification ?? "" })),
                 });

                try
                {
                    // Network errors and the buffer limit throw here and become an alert showing
                    // the exception message.
                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        SignupInfo jsonData = JsonConvert.DeserializeObject<SignupInfo>(content);

                        // On code "0", resdata is read for four ids, and each is stored in
                        // settings before "SignedUp" is sent, so whoever handles that message can
                        // read them.
                        if (jsonData.code == "0")
                        {
                            Settings.Current.EFID = jsonData.resdata.efid;
                            Settings.Current.Email = jsonData.resdata.email;
                            Settings.Current.CustomerID = jsonData.resdata.customerId;
                            Settings.Current.Poid = jsonData.resdata.poid;

                            MessagingService.Current.SendMessage("SignedUp");
                        }
                        else
                        {
                            // Unlike an HTTP failure, a rejected request shows the server's msg.
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Signup",
                                Message = "Error: " + (jsonData.msg),
                                Cancel = "OK"
                            });
                        }
                    }
                    else
                    {
                        MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                        {
                            Title = "Signup",
                            Message = "Error",
                            Cancel = "OK"
                        });
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "Signup",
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
                // Clears the guard on every path, so a failed post does not block the next tap.
                IsBusy = false;
            }

            return true;
        }

        ICommand itemTap;
        /// <summary>
        /// Created once on first read; the tap's string parameter selects the case, and other
        /// values do nothing.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async p => await ExecuteItemTap(p as string)));

        private async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "Country":
                    // Copies the English country names into an array for the picker, in the same
                    // order as the settings list.
                    string[] arrCountry = new string[Settings.Current.countries.Count()];
                    int iCountry = 0;
                    foreach (var c in Settings.Current.countries)
                    {
                        arrCountry[iCountry] = c.country_en;
                        iCountry++;
                    }

                    MessagingService.Current.SendMessage("choice", new MessagingServiceChoice
                    {
                        Title = "Nationality",
                        Items = arrCountry,
                        OnCompleted = (resultState) =>
                        {
                            // A null or empty result means the picker closed without a choice, so
                            // nothing changes.
                            if (resultState != "" && resultState != null)
                            {
                                Country = resultState;
                                // Every entry is checked, and the last name match wins; if none
                                // matches, CountryCode keeps its previous value.
                                foreach (var c in Settings.Current.countries)
                                {
                                    if (Country == c.country_en)
                                    {
                                        CountryCode = c.id;
                                    }
                                }

                                // CertType follows the code: the default code gives "1" and any
                                // other gives "2", so picking a country whose id is "12" sets "2".
                                if (CountryCode == "4939")
                                {
                                    CertType = "1"; //local
                                }
                                else
                                {
                                    CertType = "2"; //international
                                }
                            }
                        }
                    });
                    break;

                case "Terms":
                    // Opens the agreement page from the server as a modal, which needs a non-null
                    // Navigation.
                    var Terms = new ElneTorNavigationPage(new BrowserPage("Terms & Conditions", Settings.ServerUrl + "/public/packageagreement.html"));
                    await Navigation.PushModalAsync(Terms);
                    break;

                case "Signup":
                    // Every field except Identification must be non-empty. Only the empty string
                    // counts as missing, so a null field passes and is sent as "" in the request.
                    if (FirstName != String.Empty && LastName != String.Empty && Username != String.Empty && Password != String.Empty && ConfirmPassword != String.Empty && Mobile != String.Empty && Country != String.Empty)
                    {
                        // Checked only after every field is filled, so the fill-up alert comes
                        // before any mismatch alert.
                        if (Password != ConfirmPassword)
                        {
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Signup",
                                Message = "Please ensure password and confirm password is the same.",
                                Cancel = "OK"
                            });
                        }
                        else
                        {
                            await ExecutePostAsync();
                        }
                    }
                    else
                    {
                        MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                        {
                            Title = "Signup",
                            Message = "Please fill up all the fields.",
                            Cancel = "OK"
                        });
                    }
                    break;
            }

            return true;
        }
    }
}
