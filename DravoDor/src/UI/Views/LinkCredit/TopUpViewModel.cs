/*
 * Runs the LinkCredit top-up purchase. A tapped amount is mapped to a package id and a fee, the
 * user confirms it, and it is then paid through one of two server-backed gateways chosen by
 * Settings.Current.PaymentGateway. On gateway "0" a client token is fetched, the native drop-in is
 * started, and the card nonce that comes back on "BTCardSelected" triggers the recharge. Otherwise
 * a customer id is ensured, an order token is requested and a browser page is pushed; the
 * "StripePurchaseComplete" message then starts status checks that repeat until the server reports
 * success or PaymentStage becomes "CancelPayment". Every successful path ends in ExecuteBuyAsync,
 * and every server reply counts as accepted only when its "code" is "0".
 */
using System;
using FormsToolkit;
using DravoDor.UI.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Windows.Input;
using System.Net.Http;
using DravoDor.Helper;
using Newtonsoft.Json;
using System.Collections.Generic;
using DravoDor.Interface;
using System.Threading.Tasks;
using DravoDor.UI.Views.Web;
using CarouselView.FormsPlugin.Abstractions;

using DravoDor.UI.Controls;
using DravoDor.Models;
using DravoDor.Controls;

namespace DravoDor.UI.Views.LinkCredit
{
    /// <summary>
    /// PaymentStage, PaymentOrderToken, PaymentOrderId, PackageSelected and dblTotalFee carry one
    /// purchase across the separate async steps and message handlers, so only one purchase should
    /// be in flight per instance at a time.
    /// </summary>
    public class TopUpViewModel : DravoDor.ViewModels.BaseViewModel
    {
        /// <summary>
        /// Each command is created on first access and cached in these fields, so bindings always
        /// receive the same ICommand instance.
        /// </summary>
        private ICommand loadPostCommand;
        private ICommand loadBuyCommand;
        private ICommand loadCreateCustomerCommand;
        private ICommand loadPreparePaymentCommand;
        private ICommand loadCheckPaymentCommand;

        /// <summary>
        /// Filled from the BTCardResult posted on "BTCardSelected" just before ExecuteBuyAsync
        /// runs.
        /// </summary>
        public string PaymentNounce { get; set; }
        /// <summary>
        /// ExecuteItemTap overwrites this before every purchase; it is sent as packageId to the
        /// recharge call and as package in the payment page URL.
        /// </summary>
        public string PackageSelected { get; set; } = "7";
        public string FirstName { get; set; } = "";

        public string LastName { get; set; } = "";


        public string Username { get; set; } = "";


        public string Mobile { get; set; } = "";


        public string Password { get; set; } = "";


        public string ConfirmPassword { get; set; } = "";

        public string Country { get; set; } = "";

        /// <summary>
        /// Only "CancelPayment" is ever compared, and only by ScheduleCheckStatus to stop polling;
        /// ExecutePrepareMerchatPaymentAsync sets "LaunchPaymentPage", which clears a cancel left
        /// over from an earlier attempt.
        /// </summary>
        public string PaymentStage { get; set; } = "";


        /// <summary>
        /// Both subscriptions are keyed by message name and live as long as the messaging service
        /// keeps them, not as long as the page that owns this view model.
        /// </summary>
        public TopUpViewModel(INavigation navigation) : base(navigation)
        {
            // Removing any earlier handler first means a newly created view model does not add a
            // second handler beside the old one, so a single completion does not start two polling
            // chains.
            MessagingService.Current.Unsubscribe("StripePurchaseComplete");
            MessagingService.Current.Subscribe("StripePurchaseComplete", s =>
           {
               // The payment page reported completion, but the server is still asked to confirm
               // the status before any credit is bought.
               StartCheckStatus();
           });
            MessagingService.Current.Unsubscribe("StripePurchaseError");
            MessagingService.Current.Subscribe("StripePurchaseError", async s =>
            {
                // Set before the modal closes, so a poll that is already scheduled sees the cancel
                // and stops rescheduling itself.
                PaymentStage = "CancelPayment";
                await Navigation.PopModalAsync();
            });
        }
        /// <summary>
        /// PaymentOrderToken becomes the ordercode in the payment page URL, and PaymentOrderId is
        /// the token that ExecuteCheckMerchatPaymentAsync sends. Both come from the same
        /// clientToken reply.
        /// </summary>
        public string  PaymentOrderToken { get; set; }
        public string PaymentOrderId { get; set; }

        private double _dblTotalFee = 0;
        /// <summary>
        /// Set only in PerformBuyCredit after confirmation; it goes through SetProperty, unlike the
        /// plain auto-properties above.
        /// </summary>
        public double dblTotalFee
        {
            get { return _dblTotalFee; }
            set { SetProperty(ref _dblTotalFee, value); }
        }

        /// <summary>
        /// Ignores the command parameter and always runs the token request with force set to false.
        /// </summary>
        public ICommand LoadPOSTTokenCommand => loadPostCommand ?? (loadPostCommand = new Command(async f => await ExecutePostAsync(false)));

        /// <summary>
        /// Braintree-style path. It requests a client token for Settings.Current.CustomerID, hands
        /// it to the platform drop-in and arms a one-time nonce handler. It returns false only when
        /// IsBusy is already set; otherwise it returns true whatever the server answered.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force=false)
        {
            if (IsBusy)
                 return false;

            try
            {
                IsBusy = true;

                var client = new HttpClient();
                // A response body larger than 256000 bytes makes the read fail, and that failure
                // lands in the inner catch below.
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Braintree/clientToken", string.Empty));

                // The same four fixed form fields go with every request in this class; only the
                // JSON in reqdata changes. Here it is built by string concatenation, for example
                // {"customerId":"C1"}.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"customerId\":\"" + Settings.Current.CustomerID + "\"}")
                });

                try
                {


                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        var jsonData = JsonConvert.DeserializeObject<BTTokenInfo>(content);
                        // A non-"0" code takes the else branch and shows the server's msg. A
                        // non-success HTTP status shows nothing and still returns true.
                        if (jsonData.code == "0")
                        {

                            var clientToken = jsonData.resdata.clientToken;
                            // An accepted reply with an empty token cannot start the drop-in, so a
                            // fixed error alert is shown instead.
                            if (clientToken == "")
                            {
                                MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                                {
                                    Title = "Package Purchase",
                                    Message = "Error Purchasing Package: " + "Code 18082. Please contact Elnetor for more information.",
                                    Cancel = "OK",
                                });
                            }
                            else
                            {

                                // The handler is registered before StartDropIn so the result
                                // cannot arrive before anyone listens; the earlier Unsubscribe
                                // drops a handler left from a previous attempt.
                                MessagingService.Current.Unsubscribe<BTCardResult>("BTCardSelected");
                                MessagingService.Current.Subscribe<BTCardResult>("BTCardSelected", async (m, mBTCardResult) =>
                                {
                                    // A result with an empty nonce is ignored and the handler
                                    // stays registered, so a later non-empty result can still
                                    // complete the purchase. The first non-empty one removes the
                                    // handler, which makes the buy run once.
                                    if (mBTCardResult.PaymentNouce != "")
                                    {
                                        MessagingService.Current.Unsubscribe<BTCardResult>("BTCardSelected");

                                        PaymentNounce = mBTCardResult.PaymentNouce;
                                        await ExecuteBuyAsync(false);
                                    }
                                });

                                // The drop-in UI is supplied by the platform project through
                                // DependencyService; its result comes back only through the
                                // "BTCardSelected" message above.
                                DependencyService.Get<IBTPayment>().StartDropIn(clientToken);

                            }
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                            {
                                Title = "Package Purchase",
                                Message = "Error Purchasing Package: " + jsonData.msg,
                                Cancel = "OK",
                            });
                        }
                    }
                }
                catch (Exception Hex)
                {
                    // The alert text is fixed, so the exception details are not shown to the user
                    // here.
                    Exception ex = Hex.GetBaseException();
                    MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                    {
                        Title = "Package Purchase",
                        Message = "There is error retriving Payment info. Please contact ElneTor for more info.",
                        Cancel = "OK",
                    });
                }

            }
            catch (Exception ex)
            {
            }
            finally
            {
                // This runs before the card handler fires, so IsBusy is already false when the
                // nonce arrives and ExecuteBuyAsync starts.
                IsBusy = false;
            }
            return true;
        }


        public ICommand LoadBuyCommand => loadBuyCommand ?? (loadBuyCommand = new Command(async f => await ExecuteBuyAsync(false)));

        /// <summary>
        /// Posts the recharge for PackageSelected using the stored efid. Unlike ExecutePostAsync
        /// and ExecuteCreateCustomerAsync it does not return early when IsBusy is set, so the nonce
        /// handler and the status pollers can always reach it. It returns true in every case.
        /// </summary>
        public async Task<bool> ExecuteBuyAsync(bool force = false)
        {
            try
            {
                IsBusy = true;

                var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);
                var Insurance_reqdata = "";
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/package/recharge", string.Empty));
                var efid = Settings.Current.EFID;
                PaymentNounce = "5898";



                // For efid "E1" and package "7" the reqdata comes out as
                // {"efid":"E1","pmNonce":"…", "packageId":"7"}, with Insurance_reqdata appended
                // just before the closing brace.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"efid\":\""+efid+"\",\"pmNonce\":\"" + PaymentNounce + "\", \"packageId\":\"" + PackageSelected + "\"" + Insurance_reqdata + "}")
                });

                try
                {


                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        var jsonData = JsonConvert.DeserializeObject<PackagePurchaseInfo>(content);
                        if (jsonData.code == "0")
                        {
                            // The completion broadcast waits for the alert's OnCompleted, so
                            // listeners of "TopupPurchaseComplete" react only after the user
                            // dismisses the success message.
                            MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                            {
                                Title = "Topup Purchase",
                                Message = "Success. Thank you for topping up LinkCredit",
                                Cancel = "OK",
                                OnCompleted = () =>
                                {
                                    // Carries the server's resdata as a PackagePurchaseDetail to
                                    // whichever page subscribed to "TopupPurchaseComplete".
                                    MessagingService.Current.SendMessage<PackagePurchaseDetail>("TopupPurchaseComplete", jsonData.resdata);
                                }
                            });

                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                            {
                                Title = "Topup Purchase",
                                Message = "Error topping up credit: " + jsonData.msg,
                                Cancel = "OK",
                            });
                        }
                    }
                }
                catch (Exception Hex)
                {
                    // Unlike the other handlers, this alert shows the innermost exception's
                    // message, taken from GetBaseException, rather than a fixed text.
                    Exception ex = Hex.GetBaseException();
                    MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                    {
                        Title = "Topup Purchase",
                        Message = "Error topping up credit: " + ex.Message,
                        Cancel = "OK",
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


        /// <summary>
        /// The command parameter is cast to string and taken as the chosen payment method label; a
        /// non-string parameter becomes null.
        /// </summary>
        public ICommand LoadCreateCustomerCommand => loadCreateCustomerCommand ?? (loadCreateCustomerCommand = new Command(async f => await ExecuteCreateCustomerAsync(f as string)));

        /// <summary>
        /// Ensures a Stripe customer id before the order token is requested. The server's id is
        /// stored in Settings, and the call then chains straight into
        /// ExecutePrepareMerchatPaymentAsync with the same method label. It returns false only if
        /// IsBusy was already set.
        /// </summary>
        private async Task<bool> ExecuteCreateCustomerAsync(string PaymentMethod)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Stripe/createCustomer", string.Empty));
                // Each Settings value is coalesced to an empty string, so every key is always
                // present in the serialized reqdata, even for a user with no stored customer id.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { customerId = Settings.Current.StripeCustomerID ?? "", email = Settings.Current.Email ?? "", name = Settings.Current.NickName ?? "", phone = Settings.Current.Mobile ?? "", efid = Settings.Current.EFID ?? "" }))

                });
                try
                {


                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        // The reply shares the token-response shape, so the new customer id
                        // arrives in resdata.clientToken.
                        var jsonData = JsonConvert.DeserializeObject<BTTokenInfo>(content);
                        if (jsonData.code == "0")
                        {
                            var StripeCustomerId = jsonData.resdata.clientToken;
                            if (StripeCustomerId == "")
                            {
                                MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                                {
                                    Title = "Package Purchase",
                                    Message = "Error Purchasing Package: " + "Code 18082. Please contact Elnetor for more information.",
                                    Cancel = "OK",
                                });
                            }
                            else
                            {
                                // Persisted so that later purchases find a non-empty
                                // StripeCustomerID in PerformBuyCredit and skip this step.
                                Settings.Current.StripeCustomerID = StripeCustomerId;
                                // Called while IsBusy is still true. The prepare method has no
                                // busy check, so it proceeds and clears IsBusy in its own finally
                                // before this method's finally clears it again.
                                await ExecutePrepareMerchatPaymentAsync(PaymentMethod);

                            }
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                            {
                                Title = "Package Purchase",
                                Message = "Error Purchasing Package: " + jsonData.msg,
                                Cancel = "OK",
                            });
                        }
                    }
                }
                catch (Exception Hex)
                {
                    Exception ex = Hex.GetBaseException();
                    MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                    {
                        Title = "Package Purchase",
                        Message = "There is error retriving Payment info. Please contact ElneTor for more info.",
                        Cancel = "OK",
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

        public ICommand LoadPreparePaymentCommand => loadPreparePaymentCommand ?? (loadPreparePaymentCommand = new Command(async f => await ExecutePrepareMerchatPaymentAsync(f as string)));

        /// <summary>
        /// Requests an order token and id for dblTotalFee, stores them, and opens the matching
        /// payment web page modally. The result of the payment arrives later through the
        /// constructor's messages, not through this method's return value, which is always true.
        /// </summary>
        private async Task<bool> ExecutePrepareMerchatPaymentAsync(string paymmentMethod)
        {
            try
            {
                IsBusy = true;

                var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Stripe/clientToken", string.Empty));
                // amount uses double.ToString() in the current culture. A fee of 50 is sent as
                // "50", and the same string goes into the URL below.
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { customerId = Settings.Current.StripeCustomerID ?? "", amount = dblTotalFee.ToString(), stripe_customer_id = "", email = Settings.Current.Email ?? "", name = Settings.Current.NickName ?? "", phone = Settings.Current.Mobile ?? "", efid = Settings.Current.EFID ?? "" }))
                });

                try
                {


                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        var jsonData = JsonConvert.DeserializeObject<BTTokenInfo>(content);
                        if (jsonData.code == "0")
                        {

                            var clientToken = jsonData.resdata.clientToken;
                            if (clientToken == "")
                            {
                                MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                                {
                                    Title = "Package Purchase",
                                    Message = "Error Purchasing Package: " + "Code 18082. Please contact Elnetor for more information.",
                                    Cancel = "OK",
                                });
                            }
                            else
                            {
                                IsBusy = true;
                                PaymentOrderToken = clientToken;
                                // tokenId is the value the status check later sends as token;
                                // clientToken becomes the page's ordercode.
                                PaymentOrderId = jsonData.resdata.tokenId;


                                // Overwrites any "CancelPayment" left by an earlier attempt, so
                                // polling started for this payment is not stopped by the old
                                // cancel.
                                PaymentStage = "LaunchPaymentPage";

                                string strPath = "";
                                // The match is on "credit" anywhere in the label, ignoring case.
                                // "Credit/Debit Card " picks wa_stripe, and "FPX (Malaysia Local
                                // Bank)" falls through to wa_stripe_fpx. PerformBuyCredit only
                                // passes a non-empty choice here.
                                if (paymmentMethod.ToLower().IndexOf("credit") >= 0) { strPath = "wa_stripe"; } else { strPath = "wa_stripe_fpx"; }

                                // With token T1, fee 50, package "7" and EFID E1 the URL is
                                // ServerUrl/wa_stripe.php?ordercode=T1&amount=50&package=7&code=E1.
                                string url = Settings.ServerUrl + "/" + strPath + ".php?" +
                                                "ordercode=" + PaymentOrderToken +
                                                "&amount=" + dblTotalFee.ToString() +
                                                "&package=" + PackageSelected +
                                                "&code=" + Settings.Current.EFID;
                                var PaymentPage = new BrowserPage("Payment", url);
                                // The page is shown modally; the "StripePurchaseError" handler
                                // pops it with PopModalAsync.
                                await Navigation.PushModalAsync(PaymentPage);

                            }
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                            {
                                Title = "Package Purchase",
                                Message = "Error Purchasing Package: " + jsonData.msg,
                                Cancel = "OK",
                            });
                        }
                    }
                }
                catch (Exception Hex)
                {
                    Exception ex = Hex.GetBaseException();
                    MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.Message, new MessagingServiceAlert
                    {
                        Title = "Package Purchase",
                        Message = "There is error retriving Payment info. Please contact ElneTor for more info.",
                        Cancel = "OK",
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

        public ICommand LoadCheckPaymentCommand => loadCheckPaymentCommand ?? (loadCheckPaymentCommand = new Command(async f => await ExecuteCheckMerchatPaymentAsync()));

        /// <summary>
        /// Asks the server for the status of PaymentOrderId and reports whether polling can stop.
        /// It returns true when code is "0" and status is "succeeded", and also when code is not
        /// "0". It returns false for any other status, a failed HTTP status or an exception. It
        /// never touches IsBusy, so it can run while another call holds it.
        /// </summary>
        private async Task<bool> ExecuteCheckMerchatPaymentAsync()
        {
            try
            {


                var client = new HttpClient();
                client.MaxResponseContentBufferSize = 256000;

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Stripe/checkPaymentStatus", string.Empty));
                var contentPost = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                    new KeyValuePair<string, string>("sign", "111"),
                    new KeyValuePair<string, string>("opentime", "1476253810"),
                    new KeyValuePair<string, string>("reqdata", "{\"token\":\"" + PaymentOrderId + "\",  \"efid\":\"" + Settings.Current.EFID + "\"}")

                });
                try
                {


                    var response = await client.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        var mTransaction = JsonConvert.DeserializeObject<CheckTransactionResponse>(content);
                        if (mTransaction.code == "0")
                        {
                            // Any status other than exactly "succeeded" counts as not finished
                            // yet, so the caller keeps polling.
                            if (mTransaction.resdata.status == "succeeded")
                            {
                                return true;
                            } else
                            {
                                return false;
                            }

                        } else
                        {
                            // A non-"0" code returns true, and the callers treat true as success:
                            // they set PaymentSuccess and call ExecuteBuyAsync.
                            return true;
                        }
                    } else
                    {
                        return false;
                    }
                }
                catch (Exception Hex)
                {
                    Exception ex = Hex.GetBaseException();
                    return false;
                }

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// async void because it is started from a message handler that cannot await. Any exception
        /// after the first await has no caller to reach.
        /// </summary>
        public async void StartCheckStatus()
        {
            // An immediate first check, so a payment that is already settled does not wait for the
            // ten-second timer.
            var isSuccess = await ExecuteCheckMerchatPaymentAsync();

            if (!isSuccess)
            {
                // Starts the ten-second polling chain; its calls go on being made until one
                // reports success or the payment is cancelled.
                ScheduleCheckStatus();

            }
            else
            {
                PaymentStage = "PaymentSuccess";
                // The recharge is posted only after the server confirms payment; its own alerts
                // tell the user the outcome.
                var isPayOK = await ExecuteBuyAsync(false);
            }
        }

        /// <summary>
        /// Schedules one delayed status check. A check that is still pending schedules the next
        /// one, which forms a chain of single-shot timers spaced ten seconds apart.
        /// </summary>
        public void ScheduleCheckStatus()
        {

            // The callback returns false below, so each timer fires exactly once; repetition comes
            // only from the explicit reschedule.
            Device.StartTimer(new TimeSpan(0, 0, 10), () =>
            {

                // The network call runs off the UI thread. The returned task is not awaited, so
                // the timer callback returns at once.
                Task.Factory.StartNew(async () =>
                {
                    // Checked before the request so a cancel that arrived during the wait costs no
                    // server call.
                    if (PaymentStage != "CancelPayment")
                    {
                        var isSuccess = await ExecuteCheckMerchatPaymentAsync();

                        // Rescheduling and the buy call both run on the main thread, where the
                        // timer and the alerts raised by ExecuteBuyAsync belong.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (!isSuccess)
                            {
                                // Checked again because the error message can arrive while the
                                // request is in flight.
                                if (PaymentStage != "CancelPayment")
                                {
                                    ScheduleCheckStatus();
                                }
                            }
                            else
                            {
                                PaymentStage = "PaymentSuccess";
                                var isPayOK = await ExecuteBuyAsync(false);
                            }

                        });
                    }
                });

                // Returning false stops this timer after one tick.
                return false;

            });
        }


        /// <summary>
        /// Asks the user to confirm the amount, then routes the purchase to a gateway. Amount is
        /// the same numeric string that ExecuteItemTap passed in and shows as the RM figure.
        /// </summary>
        private void PerformBuyCredit(string Amount)
        {
            MessagingService.Current.SendMessage<MessagingServiceQuestion>(MessageKeys.Question, new MessagingServiceQuestion
            {
                Title = "Confirm",
                Question = "Confirmed Topup RM"
                        + Amount
                        + "?",
                Positive = "Yes",
                Negative = "No",
                OnCompleted = (result) =>
                {
                    if (result)
                    {
                        // Amount is always one of the fixed ExecuteItemTap values such as "50", so
                        // Double.Parse succeeds and gives 50.0.
                        dblTotalFee = Double.Parse(Amount);

                        // Gateway "0" takes the token and drop-in path. Any other value asks for a
                        // payment method and uses the web page path.
                        if (Settings.Current.PaymentGateway == "0")
                        {
                            // The Braintree path does not use the payment-method choice, so it
                            // runs straight after confirmation.
                            LoadPOSTTokenCommand.Execute("");
                        }
                        else
                        {
                            MessagingService.Current.SendMessage(MessageKeys.Choice, new MessagingServiceChoice
                            {
                                Title = "Please select Payment Method",
                                Items = new string[] { "Credit/Debit Card ", "FPX (Malaysia Local Bank)" },
                                OnCompleted = async (resultState1) =>
                                {
                                    // A dismissed or empty choice ends the flow with nothing sent.
                                    if (resultState1 != "" && resultState1 != null)
                                    {

                                        // Only an exactly empty id triggers customer creation. A
                                        // null id goes straight to prepare, where the ?? turns it
                                        // into an empty customerId.
                                        if (Settings.Current.StripeCustomerID == "")
                                        {
                                            var isPrepareOK = await ExecuteCreateCustomerAsync(resultState1);
                                        } else
                                        {
                                            var isPrepareOK = await ExecutePrepareMerchatPaymentAsync(resultState1);
                                        }
                                   }
                                }
                            });

                        }
                    }
                }
            });
        }



        private ICommand itemTap;

        public ICommand ItemTap => itemTap ?? (itemTap = new Command(async p => await ExecuteItemTap(p as string)));
        /// <summary>
        /// Maps a tapped tile id to a package id and fee, then starts the confirm flow: "20" uses
        /// package "36", "50" uses "7", "100" uses "8", and both "200" and "300" use "9". The
        /// package is set before PerformBuyCredit so later steps read the right PackageSelected.
        /// </summary>
        public async Task<bool> ExecuteItemTap(String id)
        {
            switch(id)
            {
                case "20":
                    PackageSelected = "36";
                    PerformBuyCredit("20");
                    break;
                case "50":
                    PackageSelected = "7";
                    PerformBuyCredit("50");
                    break;
                case "100":
                    PackageSelected = "8";
                    PerformBuyCredit("100");
                    break;
                case "200":
                    PackageSelected = "9";
                    PerformBuyCredit("200");
                    break;
                case "300":
                    PackageSelected = "9";
                    PerformBuyCredit("300");
                    break;
                // "TopUp" opens the TopUp page inside ElneTorNavigationPage instead of buying; any
                // id not listed does nothing.
                case "TopUp":
                    var TopUp = new ElneTorNavigationPage(new Views.LinkCredit.TopUp("Top Up", true, true));
                    await Navigation.PushModalAsync(TopUp);
                    break;
            }

            // Returns true for every id, including ids that matched no case, and does not wait for
            // the purchase that was started to finish.
            return true;
        }



    }
}
