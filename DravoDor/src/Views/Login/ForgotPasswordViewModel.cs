/*
 * Requests a password-reset email for the entered address and reports the outcome through alerts.
 * The Reset tap checks that Username is not empty and then runs ExecutePostAsync. That method
 * posts a form to the server, reads the JSON reply into ResetPasswordInfo, and branches on its
 * code. Every result, including HTTP failures and exceptions, becomes a MessagingServiceAlert
 * published under the "message" key. IsBusy guards against overlapping requests and is always
 * cleared in finally.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;

using FormsToolkit;
using Xamarin.Forms;
using DravoDor.Models;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using DravoDor.Controls;
using DravoDor.UI.Models;
using DravoDor.UI.Views.Web;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.NetworkInformation;
using DravoDor.ViewModels;
using Xamarin.Forms.Maps;
using System.Net.Http.Headers;
using System.Runtime.InteropServices.ComTypes;

namespace DravoDor.Views.Login
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        public string Username { get; set; } = "";

        public ForgotPasswordViewModel(INavigation navigation) : base(navigation)
        {
        }

        ICommand loadPostCommand;
        /// <summary>
        /// The command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async (f) => await ExecutePostAsync(false)));

        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            // if we're loading already, dont call again
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                // simulate network request delay

                using var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;
                // A fixed 200 ms pause comes before the request, so every attempt takes at least
                // that long.
                await Task.Delay(200);

                Uri uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/api/member/sendResetPwdCodeEmail", string.Empty));
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { email = Username }))
                });

                // Network, HTTP and deserialization failures inside this block surface as an alert
                // with the exception message.
                try
                {
                    HttpResponseMessage response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        var jsonData = JsonConvert.DeserializeObject<ResetPasswordInfo>(content);

                        // A code of "0" in the reply is the only success case; any other code
                        // shows the server's msg.
                        if (jsonData.code == "0")
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "Reset Password",
                                Message = "Success. We have sent temporaly password to your email [ "+ Username + "]. Please check your email inbox as well as spam folder. ",
                                Cancel = "OK",
                                OnCompleted = async () =>
                                {
                                    await Navigation.PopModalAsync();
                                },
                            });
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "Reset Password",
                                Message = "Error: " + jsonData.msg,
                                Cancel = "OK"
                            });
                        }
                    }
                    else
                    {
                        MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                        {
                            Title = "Reset Password",
                            Message = "Error",
                            Cancel = "OK"
                        });
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                    {
                        Title = "Reset Password",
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
                // This runs on every path, including exceptions, so a failed request never leaves
                // later taps blocked.
                IsBusy = false;
            }
            // True is returned whether or not the reset succeeded; failures are reported only
            // through alerts.
            return true;
        }

        ICommand itemTap;
        /// <summary>
        /// The tap parameter is cast with as, so a non-string parameter becomes null, matches no
        /// case and does nothing.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command<object>(async (object p) => await ExecuteItemTap(p as string)));

        async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "Terms":
                    ElneTorNavigationPage Terms = new ElneTorNavigationPage(new BrowserPage("Terms & Conditions", Helper.Settings.ServerUrl + "/public/packageagreement.html"));
                    // Terms opens the agreement page from the configured server in a modal browser
                    // page.
                    await Navigation.PushModalAsync(Terms);
                    break;
                case "Reset":
                    // Only the empty string is rejected here; a null or whitespace Username still
                    // goes on to the request.
                    if (Username != string.Empty)
                    {
                        await ExecutePostAsync(false);
                    }
                    else
                    {
                        MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                        {
                            Title = "Reset Password",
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
