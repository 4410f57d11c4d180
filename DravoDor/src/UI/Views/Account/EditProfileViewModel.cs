/*
 * Backs a profile form used both right after signup and for later edits, and posts the entered
 * fields to the server. The constructor copies an optional MemberDetail into bindable properties
 * and splits its birth text into year, month and day parts. ItemTap is the single entry point for
 * the form's taps. It raises "choice" messages whose callbacks write picked values back into these
 * properties, or, for "Update", checks required fields and calls ExecutePostAsync.
 * ExecuteNationalityPostAsync fills Settings.Current.countries, which the "Country" choice reads
 * to build its list and map a name to CountryCode and CertType. Both network methods share IsBusy,
 * so a call made while one is running returns false at once.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;

using DravoDor.ViewModels;
using Xamarin.Forms;
using System.Windows.Input;
using DravoDor.UI.Models;
using Newtonsoft.Json;
using FormsToolkit;
using DravoDor.Helper;

namespace DravoDor.UI.Views.Account
{
    /// <summary>
    /// Sex and Country hold the text the form shows, while SexValue, CountryCode and CertType hold
    /// the codes that are actually posted.
    /// </summary>
    public class EditProfileViewModel : BaseViewModel
    {
        #region Constructors

        /// <summary>
        /// When mDetail is null, every field keeps its initializer, and only FirstTimeSignup,
        /// Username and possibly the caption are set.
        /// </summary>
        public EditProfileViewModel(INavigation navigation, bool firstTimeSignup = false, MemberDetail mDetail = null) : base(navigation)
        {
            FirstTimeSignup = firstTimeSignup;
            // Username comes from stored settings rather than from mDetail. "Update" only checks
            // that it is not empty, and it is not part of the posted reqdata.
            Username = Settings.Current.Email;
            if(mDetail != null)
            {
                MyProfileDetail = mDetail;
                FirstName = MyProfileDetail.firstName;
                LastName = MyProfileDetail.lastname;
                Sex = MyProfileDetail.Sex;
                // Any Sex text other than exactly "Male", including "" or null, yields "1".
                // Without mDetail, SexValue stays null and is posted as "" through the ?? in
                // ExecutePostAsync.
                SexValue = Sex == "Male" ? "2" : "1";
                DOB = MyProfileDetail.birth;
                try
                {
                    // Expects year-month-day joined by hyphens and fills the parts in that order.
                    // With fewer than three parts, the missing index throws and the empty catch
                    // keeps the parts already set. For example, a two-part value sets year and
                    // month and leaves DOB_Day at "1". A null birth passes this test, Split then
                    // throws, and all three defaults stay.
                    if (DOB != "")
                    {
                        string[] date = DOB.Split('-');
                        DOB_Year = date[0];
                        DOB_Month = date[1];
                        DOB_Day = date[2];
                    }
                }
                catch (Exception) { }
                
                Mobile = MyProfileDetail.mobile;
                Country = MyProfileDetail.nationalityName;
                CountryCode = MyProfileDetail.nationality;
                CertType = MyProfileDetail.certType;
                Identification = MyProfileDetail.certNo;
            }

            // On first signup the welcome text from the field initializer stays; otherwise it is
            // replaced with the edit prompt.
            if (!FirstTimeSignup)
            {
                SignupCaption = "Please edit your particular here. ";
            }
        }

        #endregion

        public string SignupCaption
        {
            get { return _SignupCaption; }
            set { SetProperty(ref _SignupCaption, value); }
        }
        /// <summary>
        /// Initial caption shown on first signup; the constructor swaps it out for later edits.
        /// </summary>
        private string _SignupCaption = "Thank you for signing up with ElneTor. Please complete the registration by filling your user info below.";
        public bool FirstTimeSignup { get; set; }

        private string _FirstName = "";
        public string FirstName
        {
            get { return _FirstName; }
            set { SetProperty(ref _FirstName, value); }
        }

        private string _Sex = "";
        public string Sex
        {
            get { return _Sex; }
            set { SetProperty(ref _Sex, value); }
        }
        public string SexValue { get; set; }

        private string _DOB = "";
        public string DOB
        {
            get { return _DOB; }
            set { SetProperty(ref _DOB, value); }
        }

        /// <summary>
        /// Day, month and year start at "1", "1" and "1960". Picking only one part therefore still
        /// yields a complete DOB built from the other two defaults.
        /// </summary>
        private string _DOB_Day = "1";
        public string DOB_Day
        {
            get { return _DOB_Day; }
            set { SetProperty(ref _DOB_Day, value); }
        }

        private string _DOB_Month = "1";
        public string DOB_Month
        {
            get { return _DOB_Month; }
            set { SetProperty(ref _DOB_Month, value); }
        }

        private string _DOB_Year = "1960";
        public string DOB_Year
        {
            get { return _DOB_Year; }
            set { SetProperty(ref _DOB_Year, value); }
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
        /// Without mDetail this stays "0" until a nationality is picked. Then the Country picker sets it to
        /// "1" or "2".
        /// </summary>
        public string CertType { get; set; } = "0";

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

        private string _Country = "";
        public string Country
        {
            get { return _Country; }
            set { SetProperty(ref _Country, value); }
        }

        /// <summary>
        /// Default nationality id. The Country picker sets CertType to "1" only when the chosen id
        /// equals this same value, and to "2" otherwise.
        /// </summary>
        public string CountryCode { get; set; } = "4939";
        
        
        /// <summary>
        /// Set only from the constructor's mDetail. After that, posting reads the copied
        /// properties, not this object.
        /// </summary>
        private MemberDetail _MyProfileDetail = null;
        public MemberDetail MyProfileDetail
        {
            get { return _MyProfileDetail; }
            set { SetProperty(ref _MyProfileDetail, value); }
        }

        #region Commands
        ICommand loadPostCommand;
        /// <summary>
        /// Created on first access and cached, so bindings get the same command instance each time.
        /// </summary>
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async () => await ExecutePostAsync()));

        /// <summary>
        /// Returns false only when another request is already running. Every other outcome,
        /// including server errors and exceptions, returns true.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;
                HttpClient client = new HttpClient();
                // A response larger than 256000 bytes makes PostAsync throw. The inner catch then
                // reports it as an "Error: ..." alert.
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200); //have a delay for better animation.

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/editProfile", string.Empty));
                // The request body is form-encoded, and reqdata holds the fields as JSON. For
                // example, FirstName "Ana" and LastName "Lee" give the nickname
                // "Ana Lee".
                var contentPost = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                            new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                            new KeyValuePair<string, string>("sign", "111"),
                            new KeyValuePair<string, string>("opentime", "1476253810"),
                            new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { efid = Settings.Current.EFID ?? "", sex = SexValue ?? "", nickname = FirstName + " " + LastName, nationality = CountryCode ?? "", birth = DOB ?? "", certType = CertType ?? "", certNo = Identification ?? "", firtName = FirstName ?? "", lastName = LastName ?? "", mobile = Mobile ?? "" }))
                        });

                try
                {
                    // Only a success status is handled. Any other status falls through with no
                    // alert, and the method still returns true.
                    var response = await client.PostAsync(uri, contentPost);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        var jsonData = JsonConvert.DeserializeObject<SignupInfo>(content);

                        // Only code "0" takes the success path. On first signup it sends
                        // "loggedin" and leaves navigation to whoever handles that message; on an
                        // edit it closes the modal page.
                        if (jsonData.code == "0")
                        {
                            if (FirstTimeSignup)
                            {
                                MessagingService.Current.SendMessage("loggedin");
                            }
                            else
                            {
                                await Navigation.PopModalAsync();
                            }
                        }
                        else
                        {
                            // Any other code shows a generic alert without the server's text, and
                            // the form stays open so the user can try again.
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Edit Profile",
                                Message = "Error",
                                Cancel = "OK"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Network failures, the size limit and JSON errors land here. If the body
                    // deserializes to null, reading jsonData.code throws and also ends up here.
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "Edit Profile",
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
                
                // Cleared in finally, so the IsBusy guard lets the next call through even after an
                // exception.
                IsBusy = false;
            }

            return true;
        }

        ICommand loadNationalityPostCommand;
        public ICommand LoadNationalityPOSTCommand => loadNationalityPostCommand ?? (loadNationalityPostCommand = new Command(async () => await ExecuteNationalityPostAsync()));

        /// <summary>
        /// Uses the same busy guard, client setup and reply check as ExecutePostAsync, but stores
        /// the result in shared settings instead of navigating.
        /// </summary>
        public async Task<bool> ExecuteNationalityPostAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;
                HttpClient client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200); //have a delay for better animation.

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/common/nationality", string.Empty));
                // reqdata is built by hand as a one-field JSON object. A null EFID concatenates as
                // empty text inside the quotes.
                var contentPost = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                            new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                            new KeyValuePair<string, string>("sign", "111"),
                            new KeyValuePair<string, string>("opentime", "1476253810"),
                            new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + Settings.Current.EFID +"\"}")
                        });

                try
                {
                    var response = await client.PostAsync(uri, contentPost);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        // When code is "0", resdata.country is read directly. A reply without
                        // resdata throws, and the catch drops it without any alert.
                        var jsonData = JsonConvert.DeserializeObject<NationalityInfo>(content);
                        
                        if (jsonData.code == "0")
                        {
                            // Replaces the stored list that the "Country" choice in ExecuteItemTap
                            // reads. Until this succeeds, that choice has no list to build from.
                            Settings.Current.countries = jsonData.resdata.country;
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

        ICommand itemTap;
        /// <summary>
        /// The parameter is cast with as, so a non-string parameter reaches the switch as null and
        /// matches no case.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async p => await ExecuteItemTap(p as string)));
        private async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "DOB_Day":
                    // i runs from 1 to 31 and fills index i-1, giving the items "1" through "31"
                    // in order.
                    string[] arrDay = new string[31];
                    for(int i = 1; i < arrDay.Length + 1; i++)
                    {
                        arrDay[i-1] = i.ToString() ?? "";
                    }
                    
                    MessagingService.Current.SendMessage("choice", new MessagingServiceChoice
                    {
                        Title = "Day",
                        Items = arrDay,
                        OnCompleted = (resultState) =>
                        {
                            // A null or empty result is ignored and leaves every field unchanged.
                            if (resultState != "" && resultState != null)
                            {
                                DOB_Day = resultState;
                                // DOB is rebuilt from all three parts without zero padding,
                                // keeping the hyphen order that the constructor splits on.
                                DOB = DOB_Year + "-" + DOB_Month + "-" + DOB_Day;
                            }
                        }

                    });
                    break;
                case "DOB_Month":
                    // Same pattern as the day list: i from 1 to 12 fills index i-1 with "1"
                    // through "12".
                    string[] arrMonth = new string[12];
                    for (int i = 1; i < arrMonth.Length + 1; i++)
                    {
                        arrMonth[i-1] = i.ToString() ?? "";
                    }

                    MessagingService.Current.SendMessage("choice", new MessagingServiceChoice
                    {
                        Title = "Month",
                        Items = arrMonth,
                        OnCompleted = (resultState) =>
                        {
                            if (resultState != "" && resultState != null)
                            {
                                DOB_Month = resultState;
                                DOB = DOB_Year + "-" + DOB_Month + "-" + DOB_Day;
                            }
                        }

                    });
                    break;
                case "DOB_Year":
                    // Index i from 0 to 79 plus 1939 gives the years 1939 through 2018, oldest
                    // first.
                    string[] arrYear = new string[80];
                    for (int i = 0; i < arrYear.Length; i++)
                    {
                        arrYear[i] = (i+1939).ToString() ?? "";
                    }

                    MessagingService.Current.SendMessage("choice", new MessagingServiceChoice
                    {
                        Title = "Year",
                        Items = arrYear,
                        OnCompleted = (resultState) =>
                        {
                            if (resultState != "" && resultState != null)
                            {
                                DOB_Year = resultState;
                                DOB = DOB_Year + "-" + DOB_Month + "-" + DOB_Day;
                            }
                        }

                    });
                    break;
                case "Country":
                    
                        // Relies on Settings.Current.countries having been filled, as
                        // ExecuteNationalityPostAsync does. The items keep that list's order and
                        // show only the English names.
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
                                if (resultState != "" && resultState != null)
                                {

                                    Country = resultState;
                                    // The loop does not stop at a match, so if two entries share
                                    // an English name, the last one's id wins. A name with no
                                    // match leaves CountryCode as it was.
                                    foreach (var c in Settings.Current.countries)
                                    {
                                        if (Country == c.country_en)
                                        {
                                            CountryCode = c.id;
                                        }
                                    }

                                    // CertType is derived from the resulting CountryCode on every
                                    // pick, even when the code did not change.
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
                case "Sex":
                    // Offers exactly two items, so the else branch below is only reached with
                    // "Female".
                    MessagingService.Current.SendMessage("choice", new MessagingServiceChoice
                    {
                        Title = "Sex",
                        Items = new string[] { "Male", "Female" },
                        OnCompleted = (resultState) =>
                        {
                            if (resultState != "" && resultState != null)
                            {

                                Sex = resultState;
                                // Any choice other than "Male" maps SexValue to "1", and "Male"
                                // maps it to "2", as the constructor does for the loaded profile.
                                if (resultState == "Male")
                                {
                                    SexValue = "2";
                                }
                                else
                                {
                                    SexValue = "1";
                                }
                            }
                        }

                    });
                    break;
                case "Update":
                    // Sex, DOB, Country and Identification are not required on either path.
                    if (FirstTimeSignup)
                    {
                        // Only the empty string is rejected, so a null field passes this test,
                        // such as a null name copied from MemberDetail.
                        if (FirstName != String.Empty && LastName != String.Empty && Username != String.Empty && Mobile != String.Empty)
                        {
                            // The returned bool is not used, so a call made while IsBusy is set is
                            // dropped without any message.
                            await ExecutePostAsync();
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
                    }
                    else
                    {
                        // Same test as the signup branch; the two branches differ only in the
                        // alert title.
                        if (FirstName != String.Empty && LastName != String.Empty && Username != String.Empty && Mobile != String.Empty)
                        {
                            await ExecutePostAsync();
                        }
                        else
                        {
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Edit Profile",
                                Message = "Please fill up all the fields.",
                                Cancel = "OK"
                            });
                        }
                    }
                        break;
                case "Terms":
                    // Shows a fixed alert and opens no page.
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "In Progress",
                        Message = "Pages in progress.",
                        Cancel = "OK"
                    });
                    break;
            }
            // Always true. An id matching no case falls through the switch and does nothing.
            return true;
        }
#endregion
    }
}
