/*
 * View model for the package purchase screens. It loads the package list from the server and lays
 * it out as two-per-row tiles. It keeps the package, authorisation, insurance and total fees
 * consistent through chained property setters. It drives the purchase through terms, insurance and
 * summary pages, either with a Braintree drop-in or with a Stripe web checkout. The Stripe
 * checkout is polled until the server reports success, and then the package is bought with
 * /api/package/buy. Every server call posts a form with the same pid, pid2, sign and opentime
 * fields plus a JSON "reqdata" string, and most calls use the shared IsBusy flag to refuse
 * overlapping requests.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System.Threading.Tasks;
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Essentials;
using DravoDor.Models;
using DravoDor.UI.Models;
using DravoDor.Helper;
using DravoDor.UI.Views.Web;
using DravoDor.UI.Views.Insurance;
using DravoDor.UI.Views.LinkCredit;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.ObjectModel;
using DravoDor.Views.Main;
using DravoDor.Interface;
using DravoDor.ViewModels;
using DravoDor.UI.Views.Packages;

namespace DravoDor.Views.Packages
{
	/// <summary>
	/// One instance is passed by reference to every page in the purchase flow (Terms,
	/// PromoCodeDetail, InsuranceParticular, PackageSummary, InsuranceTerms), so those pages all
	/// read and write this same fee and selection state.
	/// </summary>
	public class AllPackagesViewModel : BaseViewModel
	{
        /// <summary>
        /// Created lazily by CommandGetInfo, so the same command instance is returned on every
        /// read.
        /// </summary>
        private ICommand cmdGetInfo;

        /// <summary>
        /// Builds the tutorial slides unless the user has already dismissed them, then wires the
        /// Stripe result messages that the web payment page sends back.
        /// </summary>
        public AllPackagesViewModel(INavigation navigation) : base(navigation)
        {
            if (!Settings.Current.PackageTutorialDismiss)
            {
                ObservableCollection<MainTutorial> mResult = new ObservableCollection<MainTutorial>();
                mResult.Add(new MainTutorial { Instruction = "Penang Bike Share", InstructionTitle = "ElneTor", ImageURL = "Tutorial1.png" });
                mResult.Add(new MainTutorial { Instruction = "Simple, Fast and Easy", InstructionTitle = "Signup", ImageURL = "Tutorial2.PNG"});
                mResult.Add(new MainTutorial { Instruction = "Pick a package that best suit you", InstructionTitle = "Select Package", ImageURL = "Tutorial3.PNG" });
                mResult.Add(new MainTutorial { Instruction = "We accept major credit / debit card", InstructionTitle = "Payment", ImageURL = "Tutorial4.PNG" });
                mResult.Add(new MainTutorial { Instruction = "Scan QR Code to release bike", InstructionTitle = "Scan", ImageURL = "Tutorial5.PNG" });
                mResult.Add(new MainTutorial { Instruction = "Penang Bike Share", InstructionTitle = "Safely Return", ImageURL = "Tutorial6.PNG" });

                // Assigning null before the new collection makes both assignments a value change,
                // so bindings re-read AllResult even though it started as a non-null empty
                // collection.
                AllResult = null;
                AllResult = mResult;
            }
            else
            {
                // The tutorial flag is persisted by the "Dismiss" case of ExecuteItemTap, so later
                // constructions skip straight to the package list.
                TutorialVisible = false;
            }
            // Setting this runs the insurance setter, which recomputes dblTotalFee without
            // insurance; with all fees still at zero the total stays at 0.
            IsInsuranceSelected = false;
            ItemTap.Execute("1day");
          
            // Clearing any existing subscription under this name before subscribing leaves only
            // this instance's handler for the completion message.
            MessagingService.Current.Unsubscribe("StripePurchaseComplete");

            // Completion from the web checkout does not buy the package directly; StartCheckStatus
            // first confirms the payment with the server.
            MessagingService.Current.Subscribe("StripePurchaseComplete", (service) =>
            {
                this.StartCheckStatus();

            });

            // Cleared before subscribing for the same reason as the completion message above.
            MessagingService.Current.Unsubscribe("StripePurchaseError");

            // Marking the stage as cancelled stops ScheduleCheckStatus from polling again, and the
            // pop closes the BrowserPage pushed by ExecutePrepareMerchatPaymentAsync.
            MessagingService.Current.Subscribe("StripePurchaseError", async (service) =>
            {
                PaymentStage = "CancelPayment";
                await Navigation.PopModalAsync();

            });

        }

       

		public string IdentityNo
		{
			get { return _IdentityNo; }
			set
			{
				SetProperty(ref _IdentityNo, value);
			}
		}

        /// <summary>
        /// Tutorial slides bound to the carousel; only filled when the tutorial has not been
        /// dismissed.
        /// </summary>
        private ObservableCollection<MainTutorial> mAllResult = new ObservableCollection<MainTutorial>();
        public ObservableCollection<MainTutorial> AllResult
        {
            get { return mAllResult; }
            set
            {
                SetProperty(ref mAllResult, value);
            }
        }

        /// <summary>
        /// Starts visible; cleared by the constructor or by the "Dismiss" tap.
        /// </summary>
        private bool mTutorialVisible = true;

        public bool TutorialVisible
        {
            get { return mTutorialVisible; }
            set
            {
                SetProperty(ref mTutorialVisible, value);
            }
        }

        /// <summary>
        /// Identity number, emergency name and emergency mobile start from stored settings and are
        /// edited on the insurance page; ExecuteUpdateProfilePostAsync sends these edited values
        /// rather than the stored ones.
        /// </summary>
        private string _IdentityNo = Settings.Current.CertNo;

        public string EmName
        {
            get { return _EmName; }
            set
            {
                SetProperty(ref _EmName, value);
            }
        }

        private string _EmName = Settings.Current.EmName;

        public string EmMobile
        {
            get { return _EmMobile; }
            set
            {
                SetProperty(ref _EmMobile, value);
            }
        }

        private string _EmMobile = Settings.Current.EmMobile;

        /// <summary>
        /// Address of the agreement page shown by the terms views; it raises no change
        /// notification.
        /// </summary>
        public string TermsURL { get; set; }
        private string _TermsType = "";
        /// <summary>
        /// Chooses which agreement panel is shown and resets the matching checkbox, so each visit
        /// to a terms page starts with Next disabled.
        /// </summary>
        public string TermsType
        {
            get { return _TermsType; }
            set
            {
                SetProperty(ref _TermsType, value);
                // Setting the checkbox true and then false leaves it unchecked while still running
                // its setter, which turns InsuranceTermsNextEnabled off.
                if (_TermsType == "InsuranceTerms") {
                    IsInsuranceTermChecked = true;
                    IsInsuranceTermChecked = false;
                    ShowInsurance = true;
                    ShowPackage = false;
                }
                else
                {
                    // Any value other than "InsuranceTerms", including the empty default, shows
                    // the package agreement instead.
                    IsPackageTermsChecked = true;
                    IsPackageTermsChecked = false;
                    ShowInsurance = false;
                    ShowPackage = true;
                }
            }
        }

        /// <summary>
        /// Package id sent as packageId by both buy requests; set by ProcessPackageTap for list
        /// tiles and by "ApplyCode" for promo packages.
        /// </summary>
        public string PackageSelected { get; set; } = "";


        private string _InsurancePrice = "@RM 0.00";
        public string InsurancePrice
        {
            get { return _InsurancePrice; }
            set
            {
               
                SetProperty(ref _InsurancePrice, value);
            }
        }




        private string _SelectedPackageFee = "RM 0.00";
        public string SelectedPackageFee
        {
            get { return _SelectedPackageFee; }
            set
            {
                SetProperty(ref _SelectedPackageFee, value);
            }
        }

        private string _SelectedPackage = "";
        public string SelectedPackage
        {
            get { return _SelectedPackage; }
            set
            {
                SetProperty(ref _SelectedPackage, value);
            }
        }

        private string _SelectedPackageDescription = "";
        public string SelectedPackageDescription
        {
            get { return _SelectedPackageDescription; }
            set
            {
                SetProperty(ref _SelectedPackageDescription, value);
            }
        }

        private string _SelectedInsuranceFee = "RM 0.00";
        public string SelectedInsuranceFee
        {
            get { return _SelectedInsuranceFee; }
            set
            {
                SetProperty(ref _SelectedInsuranceFee, value);
            }
        }

        private string _PromoCodeInsuranceDescription = "";
        public string PromoCodeInsuranceDescription
        {
            get { return _PromoCodeInsuranceDescription; }
            set
            {
                SetProperty(ref _PromoCodeInsuranceDescription, value);
            }
        }

        private string _InsuranceDescription = "";
        public string InsuranceDescription
        {
            get { return _InsuranceDescription; }
            set
            {
                SetProperty(ref _InsuranceDescription, value);
            }
        }

        private string _PromoCode = "";
        public string PromoCode
        {
            get { return _PromoCode; }
            set
            {
               
                SetProperty(ref _PromoCode, value);
            }
        }

        /// <summary>
        /// Read-only upper-case view of the promo code for display; it is derived from the backing
        /// field on each read.
        /// </summary>
        public string PromoCodeUpper {
            get
            {
                return _PromoCode.ToUpper();
            }
           
        }

        private string _PromoCodeDescription = "";
        public string PromoCodeDescription
        {
            get { return _PromoCodeDescription; }
            set
            {
                SetProperty(ref _PromoCodeDescription, value);
            }
        }

        private string _TotalFeeCaption = "from:";
        public string TotalFeeCaption
        {
            get { return _TotalFeeCaption; }
            set
            {
               
                SetProperty(ref _TotalFeeCaption, value);
            }
        }

        private string _TotalFee = "RM 0.00";
        public string TotalFee
        {
            get { return _TotalFee; }
            set
            {
                SetProperty(ref _TotalFee, value);
            }
        }

        /// <summary>
        /// Numeric total behind the TotalFee label; every fee setter below recomputes it as auth +
        /// package (+ insurance when selected).
        /// </summary>
        private double _dblTotalFee = 0.0;
        public double dblTotalFee
        {
            get { return _dblTotalFee; }
            set
            {
                SetProperty(ref _dblTotalFee, value);
                // The label is rebuilt on every change, e.g. a total of 12.5 gives "RM 12.5".
                TotalFee = "RM " + _dblTotalFee.ToString();
            }
        }

        /// <summary>
        /// Authorisation fee added to the total; ProcessPackageTap resets it to 0, and only a promo
        /// package sets it to a non-zero value.
        /// </summary>
        private double _dblAuthFee = 0.0;
        public double dblAuthFee
        {
            get { return _dblAuthFee; }
            set
            {
                SetProperty(ref _dblAuthFee, value);
                // A zero auth fee shows the total as a starting price ("from:"), and any other
                // value shows it as the full amount ("Total:").
                if (_dblAuthFee == 0)
                {
                    TotalFeeCaption = "from:";
                }
                else {
                    TotalFeeCaption = "Total:";
                }
            }
        }

        /// <summary>
        /// Setting the package fee updates its label and the total; it reads dblAuthFee, so the
        /// auth fee must be set first, as "ApplyCode" does.
        /// </summary>
        private double _dblPackageFee = 0.0;
        public double dblPackageFee
        {
            get { return _dblPackageFee; }
            set
            {
                SetProperty(ref _dblPackageFee, value);
                SelectedPackageFee = "RM " + dblPackageFee.ToString();

                // This branch adds dblInsuranceFee directly, so with package 10, insurance 2 and
                // insurance selected the total becomes 12.
                if (IsInsuranceSelected)
                {
                    dblTotalFee = dblAuthFee + dblPackageFee + dblInsuranceFee;
                }
                else {
                    dblTotalFee = dblAuthFee + dblPackageFee;
                }
                
            }
        }

        /// <summary>
        /// Insurance amount actually charged: equal to dblInsuranceFee while insurance is selected,
        /// otherwise 0.
        /// </summary>
        private double _dblSelectedInsuranceFee = 0.0;
        public double dblSelectedInsuranceFee
        {
            get { return _dblSelectedInsuranceFee; }
            set
            {
                SetProperty(ref _dblSelectedInsuranceFee, value);
                // With insurance selected and auth 0, package 10 and insurance 2, the label
                // becomes "RM 2" and the total 12; when not selected the label is "RM 0" and the
                // total is 10.
                if (IsInsuranceSelected)
                {
                    SelectedInsuranceFee = "RM " + _dblSelectedInsuranceFee.ToString();
                    dblTotalFee = dblAuthFee + dblPackageFee + dblInsuranceFee;
                }
                else
                {
                    SelectedInsuranceFee = "RM 0";
                    dblTotalFee = dblAuthFee + dblPackageFee;
                }
            }
        }

        /// <summary>
        /// Insurance price offered with the current package; it decides whether insurance can be
        /// offered at all and feeds the selected insurance fee.
        /// </summary>
        private double _dblInsuranceFee = 0.0;
        public double dblInsuranceFee
        {
            get { return _dblInsuranceFee; }
            set
            {
                SetProperty(ref _dblInsuranceFee, value);
                // A package without insurance (fee 0) hides the option and also clears any earlier
                // selection, which in turn recomputes the total without insurance.
                if (_dblInsuranceFee == 0)
                {
                    HasInsurance = false;
                    IsInsuranceSelected = false;
                }
                else {
                    HasInsurance = true;
                }
                // The price label is set before the selected fee so that both the label and the
                // total reflect the new package's insurance.
                InsurancePrice = "@RM " + _dblInsuranceFee.ToString();

                // Passing the new fee through dblSelectedInsuranceFee recomputes dblTotalFee in
                // that setter.
                if (IsInsuranceSelected)
                {
                    dblSelectedInsuranceFee = _dblInsuranceFee;
                }
                else {
                    dblSelectedInsuranceFee = 0.0;
                }
            }
        }

        /// <summary>
        /// Toggled by the insurance checkbox; it also decides whether "insure":"Yes" is added to
        /// the buy request and whether the flow visits the insurance details page.
        /// </summary>
        private bool _IsInsuranceSelected = false;
        public bool IsInsuranceSelected
        {
            get { return _IsInsuranceSelected; }
            set
            {
                SetProperty(ref _IsInsuranceSelected, value);
                // Example: auth 0, package 10, insurance 2 → selecting gives selected fee 2 and
                // total 12; deselecting gives selected fee 0 and total 10.
                if (_IsInsuranceSelected)
                {
                    dblSelectedInsuranceFee = _dblInsuranceFee;
                    dblTotalFee = dblAuthFee + dblPackageFee + dblSelectedInsuranceFee;
                }
                else {
                    dblSelectedInsuranceFee = 0.0;
                    dblTotalFee = dblAuthFee + dblPackageFee;
                }
            }
        }

        private bool _ShowInsurance = false;
        public bool ShowInsurance
        {
            get { return _ShowInsurance; }
            set
            {
                SetProperty(ref _ShowInsurance, value);
            }
        }

        private bool _HasInsurance = false;
        public bool HasInsurance
        {
            get { return _HasInsurance; }
            set
            {
                SetProperty(ref _HasInsurance, value);
            }
        }

        private bool _ShowPackage = false;
        public bool ShowPackage
        {
            get { return _ShowPackage; }
            set
            {
                SetProperty(ref _ShowPackage, value);
            }
        }

        /// <summary>
        /// Agreement checkbox on the insurance terms page; its value is mirrored into
        /// InsuranceTermsNextEnabled for the Next button.
        /// </summary>
        private bool _IsInsuranceTermChecked = false;
        public bool IsInsuranceTermChecked
        {
            get { return _IsInsuranceTermChecked; }
            set
            {
                SetProperty(ref _IsInsuranceTermChecked, value);
                if (_IsInsuranceTermChecked)
                {
                    InsuranceTermsNextEnabled = true;
                }
                else {
                    InsuranceTermsNextEnabled = false;
                }

            }
        }

        /// <summary>
        /// Agreement checkbox on the package terms page; its value is mirrored into
        /// PackageTermsNextEnabled for the Next button.
        /// </summary>
        private bool _IsPackageTermsChecked = false;
        public bool IsPackageTermsChecked
        {
            get { return _IsPackageTermsChecked; }
            set
            {
                SetProperty(ref _IsPackageTermsChecked, value);
                if (_IsPackageTermsChecked)
                {
                    PackageTermsNextEnabled = true;
                }
                else {
                    PackageTermsNextEnabled = false;
                }

            }
        }

        private bool _PackageTermsNextEnabled = false;
        public bool PackageTermsNextEnabled
        {
            get { return _PackageTermsNextEnabled; }
            set
            {
                SetProperty(ref _PackageTermsNextEnabled, value);
            }
        }

        private bool _InsuranceTermsNextEnabled = false;
        public bool InsuranceTermsNextEnabled
        {
            get { return _InsuranceTermsNextEnabled; }
            set
            {
                SetProperty(ref _InsuranceTermsNextEnabled, value);
            }
        }

        /// <summary>
        /// Keeps NothasPromoCode as its inverse, so XAML can bind visibility to either state
        /// without a converter.
        /// </summary>
        private bool _hasPromoCode = false;
        public bool hasPromoCode
        {
            get { return _hasPromoCode; }
            set
            {
                SetProperty(ref _hasPromoCode, value);
                NothasPromoCode = !_hasPromoCode;
            }
        }

        private bool _NothasPromocode = true;
        public bool NothasPromoCode
        {
            get { return _NothasPromocode; }
            set
            {
                SetProperty(ref _NothasPromocode, value);
            }
        }

       



        private string _Terms = "";
        public string Terms
        {
            get { return _Terms; }
            set
            {
                SetProperty(ref _Terms, value);
            }

        }

        /// <summary>
        /// In the Braintree path, the BTCardSelected handler overwrites this with the drop-in nonce
        /// before ExecuteBuyAsync sends it as pmNonce.
        /// </summary>
        public string PaymentNounce { get; set; } = "5899";

        /// <summary>
        /// Client token returned by the Stripe prepare call; it is passed to the web page as
        /// ordercode.
        /// </summary>
        public string PaymentOrderToken { get; set; }

        /// <summary>
        /// Token id from the prepare call; ExecuteCheckMerchatPaymentAsync sends it to query the
        /// payment status.
        /// </summary>
        public string PaymentOrderId { get; set; }
        /// <summary>
        /// Payment progress marker: "LaunchPaymentPage" after the web page opens, "PaymentSuccess"
        /// once confirmed, and "CancelPayment" after a Stripe error, which stops the polling.
        /// </summary>
        public string PaymentStage { get; set; } = "";

        /// <summary>
        /// Raw package list from /api/package/list; ExecutePackageItemTap searches it by id, so it
        /// must be loaded before a tile tap.
        /// </summary>
        private ObservableCollection<PackageDetail> _AvailablePackages = null;
        public ObservableCollection<PackageDetail> AvailablePackages
        {
            get { return _AvailablePackages; }
            set
            {
                SetProperty(ref _AvailablePackages, value);
            }

        }


        /// <summary>
        /// The same packages regrouped two per row by CreateList for the tile grid.
        /// </summary>
        private ObservableCollection<PackagesPair> _AvailablePackagesPair = new ObservableCollection<PackagesPair>();
        public ObservableCollection<PackagesPair> AvailablePackagesPair
        {
            get { return _AvailablePackagesPair; }
            set
            {
                SetProperty(ref _AvailablePackagesPair, value);
            }
        }

        /// <summary>
        /// Id of the package unlocked by the promo code; copied into PackageSelected when the code
        /// is applied.
        /// </summary>
        public string SelectedPromoCodePackageId { get; set; } = "";

        /// <summary>
        /// First package returned for the promo code; "ApplyCode" reads its auth, chargeMin,
        /// insurance and basetime fields.
        /// </summary>
        private PackageDetail _PromoCodePackageDetail = null;
        public PackageDetail PromoCodePackageDetail
        {
            get { return _PromoCodePackageDetail; }
            set
            {
                SetProperty(ref _PromoCodePackageDetail, value);
            }
        }

        public string PackageId { get; set; }

        /// <summary>
        /// Groups packages into rows of two. Even positions become Item1 and odd positions complete
        /// the row, and a trailing odd package is padded with an empty placeholder tile. Example
        /// with A, B, C: index 2 stores A, index 3 adds (A, B), index 4 stores C and, being last,
        /// adds (C, empty). An empty list gives no rows. Any exception is swallowed and returns the
        /// rows built so far.
        /// </summary>
        private ObservableCollection<PackagesPair> CreateList(ObservableCollection<PackageDetail> arr)
        {
            ObservableCollection<PackagesPair> newItems = new ObservableCollection<PackagesPair>();
            try
            {
                // Starting at 2 rather than 0 means index - 2 is the zero-based position of the
                // current package.
                int index = 2;

                PackagesPairItem Item1 = null;
                PackagesPairItem Item2 = null;

                foreach (var p in arr)
                {
                    if (index % 2 == 0)
                    {
                        Item1 = new PackagesPairItem
                                      {
                                          id = p.id,
                                          ChargeMin=p.chargeMin,
                                          Unit = p.basetime,
                                          BaseUnit = p.PackageDurationUnit,
                                          hasPackage = true,
                                          PackageColorScheme = p.PackageColorScheme,
                                          PackageColorSchemeDark = p.PackageColorSchemeDark

                                      };

                        // True when this even-position package is the last one, i.e. the count is
                        // odd, so the row must be closed here with a placeholder.
                        if (index - 2 + 1 == arr.Count)
                        {
                            // The placeholder copies the real tile's colours and has hasPackage
                            // false, so the UI can hide it while the row keeps its two-column
                            // shape.
                            Item2 = new PackagesPairItem
                                          {
                                              id = "",
                                              ChargeMin = "",
                                              Unit = "",
                                              BaseUnit = "",
                                              hasPackage = false,
                                              PackageColorScheme = p.PackageColorScheme,
                                              PackageColorSchemeDark = p.PackageColorSchemeDark
                                          };

                            newItems.Add(new PackagesPair
                            {
                                Item1 = Item1,
                                Item2 = Item2
                            });
                        }
                    }
                    else
                    {
                        // An odd position always completes the row started by the previous even
                        // position.
                        Item2 = new PackagesPairItem
                                      {
                                          id = p.id,
                                          ChargeMin = p.chargeMin,
                                          Unit = p.basetime,
                                          BaseUnit = p.PackageDurationUnit,
                                          hasPackage = true,
                                          PackageColorScheme = p.PackageColorScheme,
                                          PackageColorSchemeDark = p.PackageColorSchemeDark
                                      };

                        newItems.Add(new PackagesPair
                        {
                            Item1 = Item1,
                            Item2 = Item2
                        });
                    }

                    index = index + 1;
                }
            }
            catch (Exception ex)
            {
            }
            return newItems;
        }

        /// <summary>
        /// Binds a URL parameter; non-string parameters become null, and the resulting Uri error is
        /// caught inside ExecuteGetInfo.
        /// </summary>
        public ICommand CommandGetInfo => cmdGetInfo ?? (cmdGetInfo = new Command<Object>(
               async (URL) => await ExecuteGetInfo(URL as string)));


		/// <summary>
		/// Downloads the document at URL as text into Terms. A non-success status leaves Terms
		/// unchanged, and every error is swallowed. The result is always true.
		/// </summary>
		private async Task<bool> ExecuteGetInfo(string URL)
        {
            IsBusy = true;
			try
			{ 

				HttpClient httpClient = new HttpClient();
				// Responses larger than this buffer make the read fail, which lands in the catch
				// and leaves Terms as it was.
				httpClient.MaxResponseContentBufferSize = 256000;
				var uri = new Uri (URL); 
				try
				{
					var response = await httpClient.GetAsync(uri);
					if (response.IsSuccessStatusCode) {

                            var content = await response.Content.ReadAsStringAsync();

                            this.Terms = content;

					
                    } else {
                        var content = response.Content;
                        var status = response.StatusCode;
							
					}

				} catch (Exception ex) {
					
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

        #region POST TOKEN COMMAND
        ICommand loadPostCommand;

        public ICommand LoadPOSTTokenCommand =>
            loadPostCommand ?? (loadPostCommand = new Command<Object>(async (f) => await ExecutePostAsync(false)));

        /// <summary>
        /// Braintree path: asks the server for a client token, listens for the card nonce, and
        /// opens the native drop-in. The purchase itself happens later in ExecuteBuyAsync, when
        /// BTCardSelected arrives. Returns false only when another request is already busy.
        /// </summary>
        public async Task<bool> ExecutePostAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                // Short pause before the request, repeated in most calls here, so the busy
                // indicator is shown before the network call starts.
                await Task.Delay(200);
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Braintree/clientToken", string.Empty));
                // The request is built by string concatenation, so the body becomes
                // {"customerId":"<id>"} with the stored customer id inserted as-is.
                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                 new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("sign", "111"),
              new KeyValuePair<string, string>("opentime", "1476253810"),
              new KeyValuePair<string, string>("reqdata", "{\"customerId\":\"" + Settings.Current.CustomerID + "\"}")
                });

                try
                {
                    var response = await httpClient.PostAsync(uri,contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();
	                        BTTokenInfo jsonData = JsonConvert.DeserializeObject<BTTokenInfo>(content);


                            // A code of "0" means the server accepted the request; any other code
                            // shows the server's msg text to the user.
                            if (jsonData.code == "0")
                            {
                                string clientToken = jsonData.resdata.clientToken;
                                if (clientToken == "")
                                {
                                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                                    {
                                        Title = "Package Purchase",
                                        Message = "Error Purchasing Package: Code 18082. Please contact Elnetor for more information.",
                                        Cancel = "OK"
                                    });
                                }
                                else
                                {
                                    // Removes any handler left by an earlier attempt, so only one
                                    // handler responds to a card selection.
                                    MessagingService.Current.Unsubscribe<BTCardResult>("BTCardSelected");

                                    MessagingService.Current.Subscribe<BTCardResult>("BTCardSelected", async (m, mBTCardResult) =>
                                    {
                                        // received when braintree payment card is selected
                                        if (mBTCardResult.PaymentNouce != "") {
                                            // Unsubscribing before buying means a later selection
                                            // cannot trigger a second purchase; an empty nonce is
                                            // ignored and the subscription is kept.
                                            MessagingService.Current.Unsubscribe<BTCardResult>("BTCardSelected");
                                            PaymentNounce = mBTCardResult.PaymentNouce;
                                            await ExecuteBuyAsync();
                                        }

                                    });


                                    // The drop-in is implemented per platform behind IBTPayment,
                                    // and its result comes back through the BTCardSelected message
                                    // handled above.
                                    IBTPayment xploPlugin = DependencyService.Get<IBTPayment>();
                                    xploPlugin.StartDropIn(clientToken);
                                }
                            }
                            else {
                                MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                                {
                                    Title = "Package Purchase",
                                    Message = "Error Purchasing Package: " + jsonData.msg,
                                    Cancel = "OK"
                                });
                            }
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                    {
                        Title = "Package Purchase",
                        Message = "There is error retriving Payment info. Please contact ElneTor for more info.",
                        Cancel = "OK"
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
        #endregion

        #region Create Merchant Customer
        ICommand loadCreateCustomerCommand;

        public ICommand LoadCreateCustomerCommand =>
            loadCreateCustomerCommand ?? (loadCreateCustomerCommand = new Command<Object>(async (f) => await ExecuteCreateCustomerAsync(f as string)));

        /// <summary>
        /// Creates a Stripe customer on the server for this user, stores the returned id in
        /// settings and continues straight to ExecutePrepareMerchatPaymentAsync with the chosen
        /// payment method. It is called only when no StripeCustomerID is stored yet.
        /// </summary>
        async Task<bool> ExecuteCreateCustomerAsync(string PaymentMethod)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Stripe/createCustomer", string.Empty));
                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                  new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
         new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                 new KeyValuePair<string, string>("sign", "111"),
         new KeyValuePair<string, string>("opentime", "1476253810"),
         new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { customerId = Settings.Current.StripeCustomerID ?? "", email = Settings.Current.Email ?? "", name = Settings.Current.NickName ?? "", phone = Settings.Current.Mobile ?? "", efid = Settings.Current.EFID ?? "" }))
                });

                try
                {
                    var response = await httpClient.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        BTTokenInfo jsonData = JsonConvert.DeserializeObject<BTTokenInfo>(content);

                        if (jsonData.code == "0")
                        {
                            // The new customer id is read from the clientToken field, because the
                            // response uses the same BTTokenInfo shape as the token calls.
                            string StripeCustomerId = jsonData.resdata.clientToken;
                            if (StripeCustomerId == "")
                            {
                                MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                                {
                                    Title = "Package Purchase",
                                    Message = "Error Purchasing Package: Code 18082. Please contact Elnetor for more information.",
                                    Cancel = "OK"
                                });
                            }
                            else
                            {
                                // Stored before the next step, so the prepare call and later
                                // purchases send this id as customerId, and the next purchase
                                // skips customer creation.
                                Settings.Current.StripeCustomerID = StripeCustomerId;
                                // This chained call runs while IsBusy is still true, which is why
                                // the prepare method does not return early on IsBusy.
                                await ExecutePrepareMerchatPaymentAsync(PaymentMethod);
                            }
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "Package Purchase",
                                Message = "Error Purchasing Package: " + jsonData.msg,
                                Cancel = "OK"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                    {
                        Title = "Package Purchase",
                        Message = "There is error retriving Payment info. Please contact ElneTor for more info.",
                        Cancel = "OK"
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
        #endregion

        #region Prepare Stripe Payment
        ICommand loadPreparePaymentCommand;

        public ICommand LoadPreparePaymentCommand =>
            loadPreparePaymentCommand ?? (loadPreparePaymentCommand = new Command<Object>(async (f) => await ExecutePrepareMerchatPaymentAsync(f as string)));

        /// <summary>
        /// Stripe path: asks the server for an order token for the current dblTotalFee, then opens
        /// the hosted checkout page in a modal BrowserPage. The outcome arrives later as a
        /// StripePurchaseComplete or StripePurchaseError message.
        /// </summary>
        async Task<bool> ExecutePrepareMerchatPaymentAsync(string paymmentMethod)
        {
            // The IsBusy check has no effect here, so this method still runs when called from
            // ExecuteCreateCustomerAsync, which holds IsBusy true.
            if (IsBusy)
            { }

            try
            {
                IsBusy = true;

                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Stripe/clientToken", string.Empty));
                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                 new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                 new KeyValuePair<string, string>("sign", "111"),
         new KeyValuePair<string, string>("opentime", "1476253810"),
                 new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { customerId = Settings.Current.StripeCustomerID ?? "", amount = dblTotalFee.ToString(), stripe_customer_id = "", email = Settings.Current.Email ?? "", name = Settings.Current.NickName ?? "", phone = Settings.Current.Mobile ?? "", efid = Settings.Current.EFID ?? "" }))
                });

                try
                {
                    var response = await httpClient.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        BTTokenInfo jsonData = JsonConvert.DeserializeObject<BTTokenInfo>(content);


                        if (jsonData.code == "0")
                        {
                            string clientToken = jsonData.resdata.clientToken;
                            if (clientToken == "")
                            {
                                MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                                {
                                    Title = "Package Purchase",
                                    Message = "Error Purchasing Package: Code 18082. Please contact Elnetor for more information.",
                                    Cancel = "OK"
                                });
                            }
                            else
                            {
                                IsBusy = true;


                                 PaymentOrderToken = clientToken;
                               
                                // Kept so that ExecuteCheckMerchatPaymentAsync can query this
                                // order after the page reports completion.
                                PaymentOrderId = jsonData.resdata.tokenId;
                                PaymentStage = "LaunchPaymentPage";

                                string strPath = "";
                                // Any method text without "credit" takes the FPX page:
                                // "Credit/Debit Card" lowercases to text containing "credit" and
                                // uses wa_stripe, while "FPX (Malaysia Local Bank)" uses
                                // wa_stripe_fpx. A null method throws here and ends in the catch
                                // alert.
                                if (paymmentMethod.ToLower().IndexOf("credit") < 0)
                                {
                                    strPath = "wa_stripe_fpx";
                                }
                                else {
                                    strPath = "wa_stripe";
                                }

                                // Example: token T, total 12, package "1 Day Pass" →
                                // <server>/wa_stripe.php?ordercode=T&amount=12&package=1 Day
                                // Pass&code=<EFID>; the values are inserted without URL encoding.
                                string url = Settings.ServerUrl + "/" + strPath +  ".php?ordercode=" + PaymentOrderToken + "&amount=" + dblTotalFee.ToString() + "&package=" + SelectedPackage + "&code=" + Settings.Current.EFID;

                                BrowserPage PaymentPage = new BrowserPage("Payment", url);
                                // Pushed as a modal, so the StripePurchaseError handler and
                                // ExecuteBuyAsync can close it with PopModalAsync.
                                await Navigation.PushModalAsync(PaymentPage);

                            }


                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "Package Purchase",
                                Message = "Error Purchasing Package: " + jsonData.msg,
                                Cancel = "OK"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                    {
                        Title = "Package Purchase",
                        Message = "There is error retriving Payment info. Please contact ElneTor for more info.",
                        Cancel = "OK"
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
            #endregion

        #region Get CheckPayment
        ICommand loadCheckPaymentCommand;

        public ICommand LoadCheckPaymentCommand =>
            loadCheckPaymentCommand ?? (loadCheckPaymentCommand = new Command<Object>(async (f) => await ExecuteCheckMerchatPaymentAsync()));

        /// <summary>
        /// Asks the server for the status of the order in PaymentOrderId. A status of "succeeded"
        /// returns true, and any other status returns false. A non-success HTTP status also returns
        /// false, as does any exception. It does not touch IsBusy, so polling can run while other
        /// requests hold the flag.
        /// </summary>
        async Task<bool> ExecuteCheckMerchatPaymentAsync()
        {

            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Stripe/checkPaymentStatus", string.Empty));
                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
                 new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
                 new KeyValuePair<string, string>("sign", "111"),
         new KeyValuePair<string, string>("opentime", "1476253810"),
                 new KeyValuePair<string, string>("reqdata", "{\"token\":\"" + PaymentOrderId + "\",  \"efid\":\"" + Settings.Current.EFID + "\"}")
                });

                try
                {
                    var response = await httpClient.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        CheckTransactionResponse mTransaction = JsonConvert.DeserializeObject<CheckTransactionResponse>(content);

                        if (mTransaction.code == "0")
                        {


                            if (mTransaction.resdata.status == "succeeded")
                            {
                               return true;
                            }
                            
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else {
                        return false;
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
            }


            return false;

        }
        #endregion

        #region Check Stripe Payment Status
        /// <summary>
        /// Checks the payment once right away; if it is not yet confirmed, the check is handed to
        /// the 10-second polling loop, and once confirmed the package is bought.
        /// </summary>
        public async void StartCheckStatus()
        {

            Boolean isSuccess = await ExecuteCheckMerchatPaymentAsync();

            if (!isSuccess)
            {
                ScheduleCheckStatus();
            }
            else
            {

                // Marked before buying, so a poll already scheduled sees a stage other than
                // "CancelPayment" and the purchase state is recorded.
                PaymentStage = "PaymentSuccess";

                Boolean isPayOK = await ExecuteBuyAsync();

            }



        }

        /// <summary>
        /// Schedules one status check 10 seconds from now and re-schedules itself after each
        /// unconfirmed result. This repeats until the payment succeeds or PaymentStage becomes
        /// "CancelPayment". There is no retry limit.
        /// </summary>
        public void ScheduleCheckStatus()
        {
            // Device.StartTimer keeps firing while the callback returns true; this callback
            // returns false below, so each timer fires only once and the chain continues through
            // the recursive call.
            Device.StartTimer(new TimeSpan(0, 0, 10), () =>
            {

                // The HTTP check runs on a background task, so the timer callback returns at once.
                Task.Factory.StartNew(async () =>
                {
                    // Checked before the request, so a payment cancelled during the wait does not
                    // cause another network call.
                    if (PaymentStage != "CancelPayment")
                    {

                        Boolean isSuccess = await ExecuteCheckMerchatPaymentAsync();


                        // The result is handled on the main thread because it updates bound
                        // properties and may navigate in ExecuteBuyAsync.
                        Device.BeginInvokeOnMainThread(async () =>
                       {
                           if (!isSuccess)
                           {
                               // Checked again after the request, since the error message can
                               // arrive while the check is in flight.
                               if (PaymentStage == "CancelPayment")
                               {


                               }
                               else
                               {
                                   ScheduleCheckStatus();
                               }
                           }
                           else
                           {



                               PaymentStage = "PaymentSuccess";

                               Boolean isPayOK = await ExecuteBuyAsync();

                               if (isPayOK)
                               {
                                   


                               }
                           }
                       });



                    }

                });
                // Returning false stops this timer; any further check comes only from the
                // ScheduleCheckStatus call above.
                return false;

            });
        }

        #endregion

        #region Check Promotion Code
        ICommand loadPromoCodeCommand;

        public ICommand LoadPromoCodeCommand =>
            loadPromoCodeCommand ?? (loadPromoCodeCommand = new Command<Object>(async (f) => await ExecutePostPromoCodeAsync(false)));

        /// <summary>
        /// Validates the typed promo code with the server. When the code is valid, it fetches the
        /// package the code unlocks, and ExecutePostPackageDetailAsync then opens the promo detail
        /// page. An unknown code shows "Promo Code not found".
        /// </summary>
        public async Task<bool> ExecutePostPromoCodeAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Package/checkPromoCode", string.Empty));
                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                 new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("sign", "111"),
              new KeyValuePair<string, string>("opentime", "1476253810"),
              new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { promoCode = PromoCode ?? "" }))
                });

                try
                {
                    var response = await httpClient.PostAsync(uri,contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        PromoCodeInfo pCode = JsonConvert.DeserializeObject<PromoCodeInfo>(content);


                        if (pCode.code == "0")
                        {

                            // Runs while IsBusy is still true; the detail method does not check
                            // IsBusy, and its finally clears the flag before this method's finally
                            // does.
                            await ExecutePostPackageDetailAsync(pCode.resdata.PackageId);

                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "Package Promo Code",
                                Message = "Promo Code not found",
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
        #endregion

        #region Get Package Specific Detail
        ICommand loadPackageDetailCommand;

        public ICommand LoadPackageDetailCommand =>
            loadPackageDetailCommand ?? (loadPackageDetailCommand = new Command<Object>(async (f) => await ExecutePostPackageDetailAsync(f as string)));

        /// <summary>
        /// Loads one package by id for the promo flow. It keeps the first result, builds the promo
        /// descriptions shown on PromoCodeDetail, and pushes that page. An empty result shows
        /// "Promo Code not found", and the response code is not checked.
        /// </summary>
        public async Task<bool> ExecutePostPackageDetailAsync(string pid="")
        {
            try
            {
                IsBusy = true;

                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/Package/info", string.Empty));
                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                 new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("sign", "111"),
              new KeyValuePair<string, string>("opentime", "1476253810"),
               new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + Settings.Current.EFID + "\", \"packageId\":\"" + pid + "\"}")

                });

                try
                {
                    var response = await httpClient.PostAsync(uri,contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

	                        AllAvaiablePackageInfo pInfo = JsonConvert.DeserializeObject<AllAvaiablePackageInfo>(content);


                            if (pInfo.resdata.Count() > 0)
                            {
                                PromoCodePackageDetail = pInfo.resdata.ElementAt(0);

                                // Example: title "Weekend " and desc " Two days" give "Weekend,
                                // Two days".
                                PromoCodeDescription = PromoCodePackageDetail.title.Trim() + ", " + PromoCodePackageDetail.desc.Trim();
                                PromoCodeInsuranceDescription = "Insurance coverage (if you choose to include) during package period @RM" + PromoCodePackageDetail.insurance;
                                
                                // Stored separately from PackageSelected, so the promo package
                                // replaces the tile selection only when the user applies it.
                                SelectedPromoCodePackageId = PromoCodePackageDetail.id;

                                // The page receives this view model; its "ApplyCode" and "GoBack"
                                // taps come back to ExecuteItemTap.
                                DravoDor.UI.Views.Packages.PromoCodeDetail Promocode = new DravoDor.UI.Views.Packages.PromoCodeDetail(this, "ElneTor PromoCode", true, false);
                                await Navigation.PushAsync(Promocode);

                            }
                            else
                            {
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                    Title = "Package Promo Code",
                                    Message = "Promo Code not found",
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
        #endregion

        #region Get All Package List
        ICommand loadAllPackagesCommand;

		public ICommand LoadAllPackagesCommand =>
			loadAllPackagesCommand ?? (loadAllPackagesCommand = new Command<Object>(async (f) => await ExecuteAllPackagesAsync(false)));

		
		/// <summary>
		/// Loads the purchasable packages, rebuilds the two-per-row tiles and selects the first
		/// package by default. Failures are swallowed and leave the previous list in place. Returns
		/// false only when another request is busy.
		/// </summary>
		public async Task<bool> ExecuteAllPackagesAsync(bool force = false)
		{
			if (IsBusy)
				return false;

			try
			{
				IsBusy = true;

				HttpClient httpClient = new HttpClient ();
				httpClient.MaxResponseContentBufferSize = 256000;

				await Task.Delay (200);
				var uri = new Uri (string.Format (Settings.ServerUrl + "/api/package/list", string.Empty));
				FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
				{
                    new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("sign", "111"),
              new KeyValuePair<string, string>("opentime", "1476253810"),
					new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + Settings.Current.EFID + "\",\"type\":\"1\"}")

				});

				try
				{
					var response = await httpClient.PostAsync(uri, contentPost);
					if (response.IsSuccessStatusCode) {
						var content = await response.Content.ReadAsStringAsync ();

						AllAvaiablePackageInfo jsonData = JsonConvert.DeserializeObject<AllAvaiablePackageInfo>(content);


						if (jsonData.code == "0")
						{
							AvailablePackages = jsonData.resdata;

                            // The tile rows are rebuilt from the new list, so tile ids always
                            // match AvailablePackages when a tap is looked up.
                            AvailablePackagesPair = CreateList(AvailablePackages);

                            // Selecting the first package fills the fee and description fields; an
                            // empty list throws here and ends in the catch, leaving nothing
                            // selected.
                            PackageItemTap.Execute(AvailablePackages[0].id);
                            
						}
					}

				}
				catch (Exception ex) {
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
		#endregion

        #region Buy with stripe payment
        ICommand loadBuyCommand;

        public ICommand LoadBuyCommand =>
            loadBuyCommand ?? (loadBuyCommand = new Command<Object>(async (f) => await ExecuteBuyAsync(false)));


        /// <summary>
        /// Buys PackageSelected on the server using the current PaymentNounce, adding insurance
        /// when selected. On success it closes the modal pages and broadcasts
        /// PackagePurchaseComplete with the purchase data. It returns true only on that path, and
        /// false for server errors or exceptions.
        /// </summary>
        public async Task<bool> ExecuteBuyAsync(bool force = false)
        {
            // The IsBusy check has no effect, so this method still runs when called from the
            // card-selected handler or from the status polling while another call holds the flag.
            if (IsBusy)
            { }

            try
            {
                IsBusy = true;

                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);

                string Insurance_reqdata = "";

                // The insurance key is appended only when selected; otherwise the request has no
                // "insure" field at all.
                if (IsInsuranceSelected)
                {
                    Insurance_reqdata = ",\"insure\":\"Yes\"";

                }

                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/package/buy", string.Empty));
                string strEFID = Settings.Current.EFID;

                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[] {
               new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("sign", "111"),
              new KeyValuePair<string, string>("opentime", "1476253810"),
				new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + strEFID + "\",\"pmNonce\":\"" + PaymentNounce + "\", \"packageId\":\"" + PackageSelected + "\"" + Insurance_reqdata + "}")

                });

                try
                {
                    var response = await httpClient.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

	                        PackagePurchaseInfo jsonData = JsonConvert.DeserializeObject<PackagePurchaseInfo>(content);


                            if (jsonData.code == "0")
                            {
                                
                              
                                // Closes the modal pages, such as the Stripe BrowserPage, before
                                // announcing completion, so listeners run with the package pages
                                // uncovered.
                                foreach (var modal in Navigation.ModalStack)
                                {
                                    await Navigation.PopModalAsync();
                                }

                                // Other parts of the app subscribe to PackagePurchaseComplete and
                                // receive the purchase resdata.
                                MessagingService.Current.SendMessage("PackagePurchaseComplete", jsonData.resdata);
                                
                                return true;


                            }
                            else
                            {
                                MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                                {
                                    Title = "Package Purchase",
                                    Message = "Error Purchasing Package: " + jsonData.msg,
                                    Cancel = "OK"
                                });
                            }
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                    {
                        Title = "Package Purchase",
                        Message = "Error Purchasing Package: " + ex.Message,
                        Cancel = "OK"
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


            return false;
        }
		#endregion


        #region Buy with link credit
        ICommand loadBuyWithLinkCreditCommand;

        public ICommand LoadBuyWithLinkCreditCommand =>
            loadBuyWithLinkCreditCommand ?? (loadBuyWithLinkCreditCommand = new Command<Object>(async (f) => await ExecuteBuyWithLinkCreditAsync(false)));


        /// <summary>
        /// Buys the package from stored link credit instead of a card. It sends an empty pmNonce
        /// with useelneTorCredit set to "1" and otherwise follows the same request and success
        /// handling as ExecuteBuyAsync. Returns false only when already busy.
        /// </summary>
        public async Task<bool> ExecuteBuyWithLinkCreditAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);

                string Insurance_reqdata = "";

                if (IsInsuranceSelected)
                {
                    Insurance_reqdata = ",\"insure\":\"Yes\"";

                }


                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/package/buy", string.Empty));
                string strEFID = Settings.Current.EFID;

                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                     new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("sign", "111"),
              new KeyValuePair<string, string>("opentime", "1476253810"),
					new KeyValuePair<string, string>("reqdata", "{\"efid\":\"" + strEFID + "\",\"pmNonce\":\"\", \"useelneTorCredit\":\"1\", \"packageId\":\"" + PackageSelected + "\"" + Insurance_reqdata + "}")

                });

                try
                {
                    var response = await httpClient.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

	                        PackagePurchaseInfo jsonData = JsonConvert.DeserializeObject<PackagePurchaseInfo>(content);


                            if (jsonData.code == "0")
                            {
                                
                                foreach (var modal in Navigation.ModalStack)
                                {
                                    await Navigation.PopModalAsync();
                                }

                                MessagingService.Current.SendMessage("PackagePurchaseComplete", jsonData.resdata);

                            }
                            else
                            {
                                MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                                {
                                    Title = "Package Purchase",
                                    Message = "Error Purchasing Package: " + jsonData.msg,
                                    Cancel = "OK"
                                });
                            }
                    }
                }
                catch (Exception ex)
                {
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                    {
                        Title = "Package Purchase",
                        Message = "Error Purchasing Package: " + ex.Message,
                        Cancel = "OK"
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
        #endregion

        #region Update Profile
        ICommand loadUpdateProfilePostCommand;

        public ICommand LoadUpdateProfilePOSTCommand =>
            loadUpdateProfilePostCommand ?? (loadUpdateProfilePostCommand = new Command<Object>(async (f) => await ExecuteUpdateProfilePostAsync(false)));

        /// <summary>
        /// Saves the identity and emergency contact entered on the insurance page to the member
        /// profile, then opens the insurance agreement page. Stored settings supply the other
        /// profile fields, and the nickname is built as "First Last".
        /// </summary>
        public async Task<bool> ExecuteUpdateProfilePostAsync(bool force = false)
        {
            if (IsBusy)
                return false;

            try
            {
                IsBusy = true;

                HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                await Task.Delay(200);
                var uri = new Uri(string.Format(Settings.ServerUrl + "/api/member/editProfile", string.Empty));
                FormUrlEncodedContent contentPost = new FormUrlEncodedContent(new[]
                {
                  
                 new KeyValuePair<string, string>("pid", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("pid2", "YOUR_PARTNER_ID"),
              new KeyValuePair<string, string>("sign", "111"),
              new KeyValuePair<string, string>("opentime", "1476253810"),
					new KeyValuePair<string, string>("reqdata", JsonConvert.SerializeObject(new { efid = Settings.Current.EFID ?? "", sex = Settings.Current.Sex ?? "", nickname = Settings.Current.FirstName + " " + Settings.Current.LastName, nationality = Settings.Current.Nationality ?? "", birth = Settings.Current.DOB ?? "", certType = Settings.Current.CertType ?? "", certNo = IdentityNo ?? "", firtname = Settings.Current.FirstName ?? "", lastname = Settings.Current.LastName ?? "", mobile = Settings.Current.Mobile ?? "", emMobile = EmMobile ?? "", emName = EmName ?? "" }))
                });

                try
                {
                    var response = await httpClient.PostAsync(uri, contentPost);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync();

                        SignupInfo jsonData = JsonConvert.DeserializeObject<SignupInfo>(content);


                        if (jsonData.code == "0")
                        {
                            // The "InsuranceTerms" type makes the terms page show the insurance
                            // panel through the TermsType setter.
                            InsuranceTerms Insuranceterms = new InsuranceTerms(this, "Insurance Terms", "InsuranceTerms", Settings.ServerUrl + "/public/insuranceagreement.html", true, true);
                            await Navigation.PushAsync(Insuranceterms);

                        }
                        else
                        {
                            // Any non-zero code shows a bare "Error" alert; network and parse
                            // failures are swallowed without an alert.
                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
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
        #endregion

        #region Events

        ICommand itemTap;
        public ICommand ItemTap => itemTap ?? (itemTap = new Command<Object>(async (p) => await ExecuteItemTap(p as string)));

        /// <summary>
        /// Central handler for button taps across the purchase pages; the id picks the step.
        /// Unrecognised ids fall through the switch and do nothing.
        /// </summary>
        private async Task<bool> ExecuteItemTap(string id)
        {
            // The "en" culture makes server amounts such as "12.50" parse with a dot decimal
            // whatever the device culture is.
            CultureInfo locale = new CultureInfo("en");


            switch (id)
            {
                case "Confirm":
                    // All three insurance details must be non-empty before the profile is sent;
                    // otherwise an alert asks for them.
                    if (EmName != string.Empty && EmMobile != string.Empty && IdentityNo != string.Empty) {
                       
                        await ExecuteUpdateProfilePostAsync();

				} else {
					MessagingService.Current.SendMessage<MessagingServiceAlert> ("message", new MessagingServiceAlert {
						Title = "Insurance Detail",
						Message = "Please enter information required for Insurance package.",
						Cancel = "OK",

					});

				}
					break;

				case "GoBack":

				    // Leaving the promo page discards the code, so the normal tile selection
				    // applies again.
				    PromoCode = "";
                    hasPromoCode = false;
					await Navigation.PopAsync();

					break;

				case "ApplyCode":
                    // Order matters: the auth fee is set first so the package fee setter totals
                    // with it, and the insurance fee comes last so its setter adds insurance when
                    // selected. Example: auth 1, charge 10, insurance 2, not insured → total 11,
                    // shown with caption "Total:".
                    dblAuthFee = Double.Parse(PromoCodePackageDetail.auth, locale);
                    dblPackageFee = Double.Parse(PromoCodePackageDetail.chargeMin, locale);
                    dblInsuranceFee = Double.Parse(PromoCodePackageDetail.insurance, locale);

                    PackageSelected = SelectedPromoCodePackageId;

                     string baseUnit = "";
                    double totalHrs = 0.0;

                    // A basetimeUnit of "1" is treated as days and anything else as years.
                    if (PromoCodePackageDetail.basetimeUnit == "1")
                    {
                        baseUnit = "Day";
                        // Plural only above one, e.g. basetime "3" gives "Days" while "1" gives
                        // "Day"; basetime must be a whole number for int.Parse.
                        if (int.Parse(PromoCodePackageDetail.basetime) > 1)
                        {
                            baseUnit = "Days";
                        }
                        // Example: basetime "3" → 72 hours, giving "72 hrs to access Elnetor".
                        totalHrs = 24.0 * Double.Parse(PromoCodePackageDetail.basetime, locale);

                        SelectedPackageDescription = totalHrs.ToString() + " hrs to access Elnetor";
                        InsuranceDescription = totalHrs.ToString() + " hrs coverage during package period";
                    
                    }
                    else
                    {

                        baseUnit = "Year";
                        totalHrs =  24.0 * Double.Parse(PromoCodePackageDetail.basetime, locale);

                        SelectedPackageDescription = PromoCodePackageDetail.basetime + " Year to access Elnetor";
                        InsuranceDescription = PromoCodePackageDetail.basetime + " Year coverage during package period";

                    }

                    // Example: basetime "3" in days gives "3 Days Pass", and "1" in years gives "1
                    // Year Pass".
                    SelectedPackage = PromoCodePackageDetail.basetime + " " + baseUnit + " Pass";

                    // Set before pushing Terms, so the following pages can show the promo state
                    // through hasPromoCode and NothasPromoCode.
                    hasPromoCode = true; 

                    await Navigation.PushAsync(new Terms(this, "ElneTor Terms", "PackageTerms", Settings.ServerUrl + "/public/packageagreement.html", true, true));

                    break;

				case "NextToTerms":


                    // A typed code is validated first and leads to the promo detail page; only an
                    // empty code goes straight to the package terms with the tile selection.
                    if (PromoCode != "")
                    {
                        await ExecutePostPromoCodeAsync();
                    }
                    else
                    { 
                        hasPromoCode = false;

                        await Navigation.PushAsync(new Terms(this, "ElneTor Terms", "PackageTerms", Settings.ServerUrl + "/public/packageagreement.html", true, true));

                    }


                    break;


                case "NextToConfirmPackage":

                    // Insured purchases collect identity and emergency contact first; that page's
                    // "Confirm" tap saves the profile and then shows the insurance terms.
                    if (IsInsuranceSelected)
                    {
                        InsuranceParticular InsuranceInfo = new InsuranceParticular(this, "Insurance Info", true, true);
                        await Navigation.PushAsync(InsuranceInfo);
                    }
                    else
                    {
                        PackageSummary PackageSummary = new PackageSummary(this, "Summary", true, true);
                        await Navigation.PushAsync(PackageSummary);

                    }


                    break;

				case "NextToConfirmInsurace":

                    // Reached from the insurance terms page, after the insurance details have been
                    // saved.
                    PackageSummary PackageSummaryinsure = new PackageSummary(this, "", true, false);
                    await Navigation.PushAsync(PackageSummaryinsure);

                    break;


                case "PackageBuyCancel":
                    // Closes the modal summary without buying.
                    await Navigation.PopModalAsync();
                    break;

                case "PackageBuyConfirm":

                    Settings.Current.EnableLinkCredit = "0";

                    if (Settings.Current.EnableLinkCredit == "1")
                    {

                        if (Double.Parse(Settings.Current.TotalAccount, locale) > dblTotalFee + 0)
                        {

                            LoadBuyWithLinkCreditCommand.Execute("");
                        }
                        else
                        {


                            MessagingService.Current.SendMessage<MessagingServiceAlert>("message", new MessagingServiceAlert
                            {
                                Title = "Insufficient Link Credit",
                                Message = "Please top up your link credit to purchase pass.",
                                Cancel = "OK",
                                OnCompleted = new Action(async () =>
                                {

                                    TopUp TopUp = new TopUp("Summary", true, true);
                                    await Navigation.PushAsync(TopUp);
                                })
                            });
                        }

                    }
                    else
                    {

                        // The user confirms first; the payment gateway setting then picks
                        // Braintree ("0") or Stripe (any other value).
                        MessagingService.Current.SendMessage<MessagingServiceQuestion>("question", new MessagingServiceQuestion
                        {
                            Title = "Confirm",
                            Question = "Confirmed Package Purchase?",

                            Positive = "Yes",
                            Negative = "No",
                            OnCompleted = new Action<bool>((result) =>
                            {
                                if (result)
                                {
                                    if (Settings.Current.PaymentGateway == "0")
                                    {
                                        // Braintree: ExecutePostAsync opens the drop-in, and the
                                        // card nonce later triggers ExecuteBuyAsync.
                                        LoadPOSTTokenCommand.Execute("");

                                    }
                                    else
                                    { 
                                        // Stripe: the chosen item text is passed on and decides
                                        // between the card and FPX checkout pages.
                                        MessagingService.Current.SendMessage<MessagingServiceChoice>("choice", new MessagingServiceChoice
                                        {
                                            Title = "Please select Payment Method",
                                            Items = new[] { "Credit/Debit Card", "FPX (Malaysia Local Bank)"  },
                                            OnCompleted = new Action<string>(async resultState =>
                                            {
                                                // A null or empty choice means the user dismissed
                                                // the picker, so nothing happens.
                                                if (resultState != "" && resultState != null)
                                                {
                                                    // A user without a stored Stripe customer is created
                                                    // first; ExecuteCreateCustomerAsync then continues
                                                    // into the prepare step itself.
                                                    if (Settings.Current.StripeCustomerID == "")
                                                    {
                                                        Boolean isPrepareOK = await ExecuteCreateCustomerAsync(resultState);
                                                    }
                                                    else
                                                    {
                                                        Boolean isPrepareOK = await ExecutePrepareMerchatPaymentAsync(resultState);

                                                    }



                                                }

                                            })
                                        });
                                    }
                                }
                            })
                        });

                    }

                    break;

                case "Dismiss":
                    // Persisted, so the constructor hides the tutorial on later visits.
                    Settings.Current.PackageTutorialDismiss = true;
                    TutorialVisible = false;
                    break;

            }

			return true;
		}

        ICommand itemPackageTap;
        public ICommand PackageItemTap => itemPackageTap ?? (itemPackageTap = new Command<Object>(async (p) => await ExecutePackageItemTap(p as string)));

        /// <summary>
        /// Looks up the tapped tile's package by id and applies its fees and labels. An unknown id
        /// changes nothing, and only the first match is used.
        /// </summary>
        private async Task<bool> ExecutePackageItemTap(string id)
        {
         foreach (var p in AvailablePackages) {
            if (p.id == id)
            {
                    ProcessPackageTap(id, p.PackageName, p.chargeMin, p.insurance);
                    break;
            }
         }
            return true;
        }

        /// <summary>
        /// Highlights the tapped tile, resets the auth fee and then sets the fees and labels for
        /// the package. The fees and labels are chosen by the package name (1day, 2day, 3day, 7day,
        /// 1year); other names only update the highlight.
        /// </summary>
        private void ProcessPackageTap(string id, string Name, string ChargeMin, string Insurance)
        {

        ObservableCollection<PackagesPair> items = AvailablePackagesPair;
        int i = 0;
        
        foreach (var p in items)
        {
            // Every tile, placeholders included, is cleared first, so exactly one tile ends up
            // highlighted when the id matches.
            items[i].Item1.PackageNotSelected = true;
            items[i].Item2.PackageNotSelected = true;

            if (p.Item1.id == id)
            {
               items[i].Item1.PackageNotSelected = false;
            }
            else if (p.Item2.id == id)
            {
               items[i].Item2.PackageNotSelected = false;
            }

                i = i + 1;
            }

           
           
          
            // List packages carry no auth fee; resetting it also returns the total caption to
            // "from:" and replaces any auth fee left by an applied promo code.
            dblAuthFee = 0.0;

            // The flags changed inside existing items; assigning null and then the same collection
            // makes both assignments a change, so the grid re-reads the items.
            AvailablePackagesPair = null;
            AvailablePackagesPair = items;
            


            CultureInfo locale = new CultureInfo("en");
        
            // Example "3day" with chargeMin "15" and insurance "3": package fee 15, insurance
            // price "@RM 3", total 15 or 18 depending on whether insurance is selected, label "3
            // Days Pass".
            switch (Name)
            {
                case "1day":

                    // Package fee before insurance fee, so the insurance setter's recalculation
                    // includes the new package price.
                    dblPackageFee = Double.Parse(ChargeMin, locale);
                    dblInsuranceFee = Double.Parse( Insurance, locale);

                    PackageSelected = id;
                    SelectedPackage = "1 Day Pass";
                    SelectedPackageDescription = "24hrs to access Elnetor";
                    InsuranceDescription = "24hrs coverage during package period";
                 

                    break;

                case "2day":
                    dblPackageFee = Double.Parse(ChargeMin, locale);
                    dblInsuranceFee = Double.Parse(Insurance, locale);

                    PackageSelected = id;
                    SelectedPackage = "2 Days Pass";
                    SelectedPackageDescription = "48hrs to access Elnetor";
                    InsuranceDescription = "48hrs coverage during package period";



                    break;

                case "3day":

                    dblPackageFee = Double.Parse(ChargeMin, locale);
                    dblInsuranceFee = Double.Parse(Insurance, locale);

                    PackageSelected = id;
                    SelectedPackage = "3 Days Pass";
                    SelectedPackageDescription = "72hrs to access Elnetor";
                    InsuranceDescription = "72hrs coverage during package period";

                    break;

                case "7day":
                    dblPackageFee = Double.Parse(ChargeMin, locale);
                    dblInsuranceFee = Double.Parse(Insurance, locale);

                    PackageSelected = id;
                    SelectedPackage = "7 Days Pass";
                    SelectedPackageDescription = "7 days to access Elnetor";
                    InsuranceDescription = "7 days coverage during package period";


                    break;

                case "1year":
                    dblPackageFee = Double.Parse(ChargeMin, locale);
                    dblInsuranceFee = Double.Parse(Insurance, locale);

                    PackageSelected = id;
                    SelectedPackage = "1 Year Pass";
                    SelectedPackageDescription = "365 days to access Elnetor";
                    InsuranceDescription = "365 days coverage during package period";
                   

                    break;
            }





        }
        #endregion


    }
}
