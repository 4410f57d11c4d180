/*
 * Backs a package detail screen: it loads one package from the server by its id into MyPackage,
 * and lets the user clear the package or open its rides. Both server calls post form-encoded
 * fields whose reqdata field carries a small JSON object with the current EFID and PackageId. Both
 * share the IsBusy flag, so a load and a clear cannot run at the same time. Taps arrive through
 * ItemTap as a label string. The clear path asks for confirmation, calls the server, and on
 * success broadcasts "PackageCleared" and closes the modal page once the alert is dismissed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using FormsToolkit;
using DravoDor.Controls;
using DravoDor.Helper;
using DravoDor.Models;
using DravoDor.ViewModels;
using DravoDor.Views.Ride;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DravoDor.Views.MyPackages
{
    public class PackageDetailViewModel : BaseViewModel
    {
        public string IsActive { get; set; }
        public string PackageId { set; get; }
        /// <summary>
        /// Decides whether clearing is offered; the constructor sets it from IsActive, and
        /// SetProperty raises the change notification.
        /// </summary>
        bool _CanClear = false; public bool CanClear { get { return _CanClear; } set { SetProperty(ref _CanClear, value); } }
        /// <summary>
        /// Filled from the resdata part of the detail response. The field is public as well, but
        /// writing it directly skips the change notification that the property raises.
        /// </summary>
        public DravoDor.Models.PackageDetail myPackage = null; public DravoDor.Models.PackageDetail MyPackage { get { return myPackage; } set { SetProperty(ref myPackage, value); } }


        ICommand loadPostCommand;
        /// <summary>
        /// Created on first access and reused afterwards; the command parameter is ignored and the
        /// load runs with default arguments.
        /// </summary>
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async p => await ExecutePostAsync()));

        public PackageDetailViewModel(INavigation n, string Pid, string isactive) : base(n)
        {
            PackageId = Pid;
            IsActive = isactive;
            // Case-insensitive substring test: "Expired" or "Package expired" turns clearing off,
            // while "Active" leaves it on. IsActive must not be null here.
            if(IsActive.ToLower().IndexOf("expired") >= 0)
            {
                CanClear = false;
            }
            else
            {
                CanClear = true;
            }
        }
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            // A call made while either request is running returns false at once and sends nothing.
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;
                using var client = new HttpClient();
                // Caps the buffered response at 256,000 bytes (1024 × 250); a larger body makes
                // the read throw, and the catch below absorbs that.
                client.MaxResponseContentBufferSize = 1024 * 250;
                await Task.Delay(200);
                // The URL text has no format placeholders, so string.Format returns it unchanged.
                var uri = new Uri(string.Format(Settings.ServerUrl + $"/api/member/packageDetail", string.Empty));
                // reqdata is JSON built by concatenation, shaped like {"efid":"…", "poid":"…"}
                // with the current EFID and PackageId.
                HttpContent contentPost = new FormUrlEncodedContent(new[]
               {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+Settings.Current.EFID+"\", \"poid\":\"" + PackageId + "\"}"),
                });
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    // A non-success status code produces no message and leaves MyPackage as it
                    // was.
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        PackageInfo pInfo = JsonConvert.DeserializeObject<PackageInfo>(content);
                        // Assigning through the property notifies bound views of the new detail.
                        MyPackage = pInfo.resdata;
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
                // Runs on every exit path, including caught exceptions, so later calls are not
                // blocked.
                IsBusy = false;
            }
            // True means the call got past the busy check, not that the load succeeded.
            return true;
        }

        ICommand loadPostCancelCommand;
        public ICommand LoadPOSTCancelCommand => loadPostCancelCommand ?? (loadPostCancelCommand = new Command(async p => await ExecutePostCancelAsync()));

        public async Task<bool> ExecutePostCancelAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;
                using var client = new HttpClient();
                client.MaxResponseContentBufferSize = 1024 * 250;
                await Task.Delay(200);
                var uri = new Uri(string.Format(Settings.ServerUrl + $"/api/package/clear", string.Empty));
                // Same fields as the detail request, except that the JSON names the id
                // packageOrderId instead of poid.
                HttpContent contentPost = new FormUrlEncodedContent(new[]
               {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+Settings.Current.EFID+"\", \"packageOrderId\":\"" + PackageId + "\"}"),
                });
                try
                {
                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
                        ClearPackageInfo pInfo = JsonConvert.DeserializeObject<ClearPackageInfo>(content);
                        // Success is read from the body: only a code of exactly "0" counts,
                        // whatever the HTTP status was.
                        if (pInfo.code == "0")
                        {
                            // Sent before the alert, so other subscribers hear of the clear before
                            // the user dismisses it.
                            FormsToolkit.MessagingService.Current.SendMessage("PackageCleared");
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "Package Clear",
                                Message = "Successfully Cleared",
                                Cancel = "OK",
                                OnCompleted = async () =>
                                {
                                    // The modal page is closed only after the user dismisses the
                                    // success alert.
                                    await Navigation.PopModalAsync();
                                }
                            });

                        }
                        else
                        {
                            // The server's msg is appended directly after "Error".
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "Package Clear Error",
                                Message = "Error" + pInfo.msg,
                                Cancel = "OK",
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
        /// A non-string parameter becomes null through the as cast and matches no case below.
        /// </summary>
        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async p => await ExecuteItemTap(p as string)));

        async Task<bool> ExecuteItemTap(string id)
        {
            switch (id)
            {
                case "Cancel Package":
                    // Only a Yes answer runs the clear request; No does nothing.
                    MessagingService.Current.SendMessage<MessagingServiceQuestion>("question", new MessagingServiceQuestion
                    {
                        Title = "Clear Package",
                        Question = "Confirmed Clear Package?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = async (result) =>
                        {
                            if (result)
                            {
                                await ExecutePostCancelAsync();
                            }
                        }

                    });
                    break;
                case "View Ride":
                    // Opens this package's rides as a modal page, passing PackageId and a title
                    // string.
                    var myRidesPage = new ElneTorNavigationPage(new MyRides(PackageId, "My Package Rides", true, true));
                    await Navigation.PushModalAsync(myRidesPage);
                    break;
            }
            // Returns true for every id, including ones that match no case.
            return true;
        }
    }
}
