/*
 * Fetches the nationality list and the member profile from the server by posting form-encoded
 * requests, and stores the results in the shared Settings.Current object. Both fetch methods share
 * the IsBusy flag, so while one is running a call to either returns false at once without sending
 * anything. Each method posts the same signing fields plus a JSON reqdata field carrying the
 * stored EFID. It then checks the response's code field for "0", and on any other code sends a
 * "message" alert through MessagingService. The two commands wrap the methods for binding and are
 * created on first access.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DravoDor.Helper;
using DravoDor.Models;
using DravoDor.UI.Models;
using DravoDor.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using FormsToolkit;
using System.Net.Http;
using System.Threading.Tasks;

namespace DravoDor.UI.Views.Startup
{
    public class StartupViewModel : BaseViewModel
    {
		ICommand loadNationalityPostCommand;
		ICommand loadPostMyProfileCommand;

		public StartupViewModel() : base(null)
		{
		}

		/// <summary>
		/// Holds the last profile read by ExecutePostMyProfileAsync; it stays null until a call
		/// gets code "0".
		/// </summary>
		MemberDetail _MyProfileDetail = null;
        public MemberDetail MyProfileDetail
        {
            get { return _MyProfileDetail; }
            set
            {
                SetProperty(ref _MyProfileDetail, value);
            }
        }
		public async Task<bool> ExecuteNationalityPostAsync(bool force = false)
		{
			// Returns false without any request when either fetch is already in progress, since
			// both methods test and set this same flag.
			if (IsBusy)
				return false;

			try
			{
				IsBusy = true;

				// Disposed when the enclosing try block ends, after the response has been read.
				using var client = new HttpClient();
				// Caps buffered response content at 256000 bytes; a larger body makes the read
				// throw.
				client.MaxResponseContentBufferSize = 256000;

				await Task.Delay(200);

				var uri = new Uri(string.Format(Settings.ServerUrl + "/api/common/nationality", string.Empty));

				// The reqdata value is JSON built by string concatenation with the EFID, e.g. an
				// EFID of abc gives {"efid":"abc"}.
				var contentPost = new FormUrlEncodedContent(new[]
				 {
					new KeyValuePair<string, string>("pid", "<PARTNER_ID>"),
					new KeyValuePair<string, string>("pid2", "<PARTNER_ID>"),
					new KeyValuePair<string, string>("sign", "<SIGN>"),
					new KeyValuePair<string, string>("opentime", "1476253810"),
					new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + DravoDor.Helper.Settings.Current.EFID + "\"}"),
				});

				try
				{
					var response = await client.PostAsync(uri,contentPost);
					if (response.IsSuccessStatusCode)
					{
						var content = await response.Content.ReadAsStringAsync();
						var jsonData = JsonConvert.DeserializeObject<NationalityInfo>(content);

						// Only code "0" counts as success; a successful HTTP status with any other
						// code still shows the alert.
						if (jsonData.code == "0")
						{
							// Replaces the shared country list with the one from the response.
							DravoDor.Helper.Settings.Current.countries = jsonData.resdata.country;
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
				// Clearing the flag here, even after an exception, keeps later calls from being
				// refused forever.
				IsBusy = false;
			}

			// True means a request was attempted, not that it succeeded; failed requests also
			// reach this line.
			return true;
		}


		/// <summary>
		/// Created once on first read and then reused; the command ignores its parameter and leaves
		/// force at false.
		/// </summary>
		public ICommand LoadNationalityPOSTCommand => loadNationalityPostCommand ?? (loadNationalityPostCommand = new Command(async f => await ExecuteNationalityPostAsync()));

		/// <summary>
		/// Same flow as the nationality fetch, but parses a MemberInfo and mirrors the returned
		/// profile into Settings.Current.
		/// </summary>
		public async Task<bool> ExecutePostMyProfileAsync(bool force = false)
		{
			if (IsBusy)
				return false;

			try
			{
				IsBusy = true;

				var client = new HttpClient();
				client.MaxResponseContentBufferSize = 256000;

				await Task.Delay(200);

				var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/profile", string.Empty));

				var contentPost = new FormUrlEncodedContent(new[]
				 {
					new KeyValuePair<string, string>("pid", "<PARTNER_ID>"),
					new KeyValuePair<string, string>("pid2", "<PARTNER_ID>"),
					new KeyValuePair<string, string>("sign", "<SIGN>"),
					new KeyValuePair<string, string>("opentime", "1476253810"),
					new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + DravoDor.Helper.Settings.Current.EFID + "\"}"),
				});

				try
				{
					var response = await client.PostAsync(uri, contentPost);
					if (response.IsSuccessStatusCode)
					{
						var content = await response.Content.ReadAsStringAsync();
						var jsonData = JsonConvert.DeserializeObject<MemberInfo>(content);

						if (jsonData.code == "0")
						{
							// Assigned through the property setter, which calls SetProperty,
							// before any field is copied into settings.
							MyProfileDetail = jsonData.resdata;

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
							DravoDor.Helper.Settings.Current.FamilyPlan = jsonData.resdata.familyplan;
							DravoDor.Helper.Settings.Current.EnableLinkCredit = jsonData.resdata.enableLinkCredit;
							DravoDor.Helper.Settings.Current.PaymentGateway = jsonData.resdata.payment_gateway;
							DravoDor.Helper.Settings.Current.StripeCustomerID = jsonData.resdata.stripe_customerId;
							// Sent only after every field has been copied, so subscribers that
							// read settings see the new values.
							MessagingService.Current.SendMessage("ElneTorCreditUpdated");

						}
						else
						{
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


		/// <summary>
		/// Lazily built like the nationality command and bound the same way.
		/// </summary>
		public ICommand LoadPOSTMyProfileCommand => loadPostMyProfileCommand ?? (loadPostMyProfileCommand = new Command(async f => await ExecutePostMyProfileAsync()));
    }
}
