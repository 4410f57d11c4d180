/*
 * Backs the bike summary modal shown before unlocking: it formats the chosen bike's number, lock
 * and station for display, and on confirm posts an unlock request to the server. A tap command
 * sends "Confirm" to the POST command and "Cancel" to closing the modal. IsBusy guards the POST,
 * so repeated taps during a request return false without sending. On a success code the method
 * closes the modal, clears the stored ride id, may record a new ride, and broadcasts
 * "BikeUnlocked"; every failure path becomes an alert message instead.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using DravoDor.ViewModels;
using DravoDor.Models;
using System.Windows.Input;
using FormsToolkit;
using DravoDor.Services;
using Plugin.Media.Abstractions;

namespace DravoDor.Views.Unlock
{
    public class BikeSummaryViewModel : DravoDor.ViewModels.BaseViewModel
    {
        private ICommand loadPostCommand;
        private ICommand cmdItemTap;

        private string _BikeNo = "";

        private string _StationNo = "";

        private string _LockNo = "";


        public BikeSummaryViewModel(INavigation navigation, BikeDetail bDetail) : base(navigation)
        {
            bikeDetail = bDetail;
			// The bike number is zero-padded to five characters and prefixed, e.g. "42" becomes
			// "PG00042"; PadLeft leaves longer numbers unchanged.
			BikeNo = "PG" + bDetail.bikeNo.PadLeft(5, '0');
            LockNo = bDetail.lockNo;
            StationNo = bDetail.stationName;
        }

        public BikeDetail bikeDetail { get; set; }

        public string BikeNo
        {
            get { return _BikeNo; }
            set
            {
                SetProperty(ref _BikeNo, value);
            }
        }

        public string StationNo
        {
            get { return _StationNo; }
            set
            {
                SetProperty(ref _StationNo, value);
            }
        }

        public string LockNo
        {
            get { return _LockNo; }
            set
            {
                SetProperty(ref _LockNo, value);
            }
        }

        /// <summary>
        /// The command ignores its parameter and always calls ExecutePostAsync with force false;
        /// because the lambda is async, Execute returns before the request finishes.
        /// </summary>
        public ICommand LoadPOSTCommand => loadPostCommand ?? (loadPostCommand = new Command(async f => await ExecutePostAsync(false)));
		public async Task<bool> ExecutePostAsync(bool force = false)
		{

			// A tap that arrives while a request is still running sends nothing; the finally block
			// below resets IsBusy, so later taps work again.
			if (IsBusy)
				return false;
        
			try
			{

				IsBusy = true;

	            using var client = new HttpClient();
				// A response larger than 256000 bytes makes the post fail, and the inner catch
				// reports it as an unlock error.
				client.MaxResponseContentBufferSize = 256000;
	            await Task.Delay(200);

                string strefid = DravoDor.Helper.Settings.Current.EFID;
                // The endpoint is the configured server URL with /api/ride/open appended.
                Uri uri = new Uri(string.Format(Helper.Settings.ServerUrl + "/api/ride/open", string.Empty));
				// reqdata is a JSON string nested in the form body; null values from settings or
				// bikeDetail are sent as empty strings, so every key is always present.
				var contentPost = new FormUrlEncodedContent(new[]
					{
					new KeyValuePair<string, string>("pid", "YOUR_PID"),
					new KeyValuePair<string, string>("pid2", "YOUR_PID"),
					new KeyValuePair<string, string>("sign", "111"),
					new KeyValuePair<string, string>("opentime", "1476253810"),
					new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { efid = strefid ?? "", qrcode = bikeDetail.qrcode ?? "",
                                                      openKey = bikeDetail.openKey ?? "",
                                                      timestamp = bikeDetail.timestamp ?? "", type = "1" }))
				});

				try
				{
					var response = await client.PostAsync(uri, contentPost);
					// A non-success HTTP status falls through with no alert, and the method still
					// returns true.
					if (response.IsSuccessStatusCode)
					{
						var content = await response.Content.ReadAsStringAsync();
						var jsonData = JsonConvert.DeserializeObject<BikeReleaseInfo>(content);
                        // Only code "0" counts as an unlock; any other code shows the server's msg
                        // in the alert.
                        if (jsonData.code == "0")
                        {
                            // The modal is closed before the stored ride id is cleared and the
                            // unlocked message is sent.
                            await Navigation.PopModalAsync();
                            DravoDor.Helper.Settings.Current.RideId = "";
                            // A new ride record is created from the returned order number only for
                            // accounts whose email contains one of these two domains.
                            if (DravoDor.Helper.Settings.Current.Email.IndexOf("fleetpartner.example") >= 0 || DravoDor.Helper.Settings.Current.Email.IndexOf("bikeshare.example") >= 0)
                            {
                                DravoDor.Helper.Settings.Current.CreateNewRide(jsonData.resdata.orderno, DravoDor.Helper.Settings.Current.Poid);
                            }
                            MessagingService.Current.SendMessage("BikeUnlocked");
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert { Title = "Unlock Bike", Message = "Error Unlock Bike: " + jsonData.msg, Cancel = "OK" });
                        }
                    }
                }
				catch (Exception ex)
				{
					// Network or parsing failures during the request show this generic alert,
					// without the server message.
					MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert { Title = "Unlock Bike", Message = "Error Unlock Bike", Cancel = "OK" });
				}

                
            }
			catch (Exception ex)
			{
                // The outer catch covers failures while building the request, for example reading
                // qrcode when bikeDetail is null.
                MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert { Title = "Unlock Bike", Message = "Error Unlock Bike.", Cancel = "OK" });
			}
			finally
			{
				IsBusy = false;
			}

            // Returns true whenever the busy guard passed, whether or not the unlock succeeded.
            return true;
		}

        public System.Windows.Input.ICommand ItemTap => cmdItemTap ?? (cmdItemTap = new Command(async p => await ExecuteItemTap(p as string)));

        /// <summary>
        /// Unknown actions do nothing, and so does null, which is what a non-string parameter
        /// becomes.
        /// </summary>
        async Task<bool> ExecuteItemTap(string Action)
        {
            switch (Action)
            {
                case "Confirm":
                    // Execute starts the post without awaiting it, so this method returns before
                    // the unlock result is known.
                    LoadPOSTCommand.Execute("");
                    break;
                case "Cancel":
                    await Navigation.PopModalAsync();
				break;
			}

            return true;
        }

    }

}
