/*
 * Sends the email typed into FamilyEmail, with the stored EFID, as a form-encoded POST to the
 * server's add-family-member endpoint. When the JSON reply carries code "0", it closes the current
 * modal page. LoadPOSTAddFamilyMemberCommand calls the posting method directly, while ItemTap
 * calls it only for the "Add" tap parameter. IsBusy is set for the whole request and cleared in
 * finally, even when the request throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using FormsToolkit;
using Newtonsoft.Json;
using DravoDor.ViewModels;
using DravoDor.Helper;
using DravoDor.UI.Models;

namespace DravoDor.UI.Views.LinkCredit
{
    public class AddNewFamilyViewModel : BaseViewModel
    {
        private string _FamilyEmail;
        public string FamilyEmail
        {
            get { return _FamilyEmail; }
            set
            {
                SetProperty(ref _FamilyEmail, value);
            }
        }

        public AddNewFamilyViewModel(INavigation navigation) : base(navigation)
        {
        }

        ICommand loadPostAddFamilyMemberCommand;
        /// <summary>
        /// The command is created on first read and cached, so bindings reuse one Command. Its
        /// parameter is ignored.
        /// </summary>
        public ICommand LoadPOSTAddFamilyMemberCommand
        {
            get
            {
                return loadPostAddFamilyMemberCommand ??
                    (loadPostAddFamilyMemberCommand = new Command(async (f) => await ExecutePostAddFamilyMemberAsync(false)));
            }
        }

        /// <summary>
        /// This always returns true, so callers see the outcome only as the modal closing or an
        /// alert.
        /// </summary>
        public async Task<bool> ExecutePostAddFamilyMemberAsync(bool force = false)
        {
            try
            {

                IsBusy = true;

                using var client = new HttpClient();
                // Responses larger than 256,000 bytes make the read throw; the inner catch shows
                // that as an alert.
                client.MaxResponseContentBufferSize = 256000;
                await Task.Delay(200);

                // The format string has no placeholders, so string.Format returns the joined
                // server URL and path unchanged.
                var uri = new Uri(string.Format(Settings.ServerUrl + $"/api/member/AddFamilyMember", string.Empty));

                var contentPost = new FormUrlEncodedContent(new[]
                {
                   new KeyValuePair<string, string>("pid", "YOUR_PID"),
                   new KeyValuePair<string, string>("pid2", "YOUR_PID"),
                   new KeyValuePair<string, string>("sign", "111"),
                   new KeyValuePair<string, string>("opentime", "1476253810"),
                   new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { efid = Settings.Current.EFID ?? "", familymemberemail = FamilyEmail ?? "" }))
                });

                try
                {

                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        var jsonData = JsonConvert.DeserializeObject<FamilyPlanInfo>(content);

                        // Any other code shows a generic error alert and leaves the modal open. A
                        // body that deserializes to null throws here and reaches the catch below.
                        if (jsonData.code == "0")
                        {
                            await Navigation.PopModalAsync();
                        }
                        else
                        {
                            MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                            {
                                Title = "Add Family Member",
                                Message = "Error",
                                Cancel = "OK"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Network, parsing and size-limit failures end here as an alert with the
                    // exception message, so the outer catch only sees failures before the post,
                    // such as building the Uri.
                    MessagingService.Current.SendMessage("message", new MessagingServiceAlert
                    {
                        Title = "Add Family Member",
                        Message = "Error: " + ex.Message,
                        Cancel = "OK"
                    });
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }

            return true;
        }

        ICommand itemTap;
        public ICommand ItemTap =>
            itemTap ?? (itemTap = new Command(async (p) => await ExecuteItemTap(p as string)));

        /// <summary>
        /// ItemTap casts its parameter with as, so a non-string arrives here as null and falls to
        /// the default case, like any unknown id, doing nothing.
        /// </summary>
        public async Task<bool> ExecuteItemTap(string id)
        {

            switch (id)
            {
                case "Add":

                    await ExecutePostAddFamilyMemberAsync(false);

                    break;

                default:
                    break;
            }

            return true;
        }

    }
}
