/*
 * Builds a full-screen QR scanner page in code: a ZXing camera view with an overlay on top, placed
 * together in a grid that replaces whatever pnlMain holds. Scanning runs only while the page is on
 * screen, switched on in OnAppearing and off in OnDisappearing. When a code is read, the page
 * closes itself and passes the text either to a "ScannedWebsite" message for web links or to the
 * shared main view model's QR command.
 */
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using System;
using DravoDor.Views.Main;
using System.Threading.Tasks;

namespace DravoDor.Views.Unlock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Scan : ContentPage
    {
        ZXingScannerView zxing;
        ZXingDefaultOverlay overlay;
        MainPageViewModel vm;

        /// <summary>
        /// The title is replaced only for a non-empty mTitle, and the Cancel item is added only
        /// when the navigation bar is also shown.
        /// </summary>
        public Scan(MainPageViewModel _vm, string mTitle = "", bool showBar = true, bool showClose = false)
        {
            InitializeComponent();
			BindingContext = vm = _vm;
            if (mTitle != "")
                Title = mTitle;
			if (!showBar)
			{
				NavigationPage.SetHasNavigationBar(this, false);
			}

            if (showClose && showBar)
            {
                var close = new ToolbarItem { Text = "Cancel", Command = new Command(async () => await Navigation.PopModalAsync()) };
                ToolbarItems.Add(close);
                // Only non-iOS platforms get an icon on the close item.
                if (Device.OS != TargetPlatform.iOS)
                    close.Icon = "toolbar_close.png";
            }

            zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
            };
            zxing.OnScanResult += Zxing_OnScanResult;

            overlay = new ZXingDefaultOverlay
            {
                TopText = "Scan the ElneTor QR code to Unlock",
                ShowFlashButton = zxing.HasTorch,
                AutomationId = "zxingDefaultOverlay",
            };
            overlay.FlashButtonClicked += Overlay_FlashButtonClicked;

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    zxing,
                    overlay
                }
            };

            // Clearing first leaves the grid as the panel's only child.
            pnlMain.Children.Clear();
            pnlMain.Children.Add(grid);

        }

        void Overlay_FlashButtonClicked(object sender, EventArgs e)
        {
            zxing.IsTorchOn = !zxing.IsTorchOn;
        }

        void Zxing_OnScanResult(ZXing.Result result)
        {
            // Navigation and the view model command are run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Stop analysis until we navigate away so we don't keep reading barcodes
                zxing.IsAnalyzing = false;

                await Navigation.PopModalAsync();
                // Waits half a second after the modal has closed, so the follow-up message or
                // command runs once the scanner page is gone.
                await Task.Delay(500);
                if (result.Text.IndexOf("http://") >= 0 || result.Text.IndexOf("https://") >= 0)
                {
                    MessagingService.Current.SendMessage<string>("ScannedWebsite", result.Text);
				}
				else {
					vm.LoadQRCommand.Execute(result.Text);
				}

            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Start analysis when the page shows up
            zxing.IsScanning = true;
            // Both flags are set because the scan-result handler and OnDisappearing turn analysis
            // off.
            zxing.IsAnalyzing = true;
        }

        protected override void OnDisappearing()
        {
            // Stop analysis when the page goes away
            zxing.IsScanning = false;
            zxing.IsAnalyzing = false;

            base.OnDisappearing();
        }

        /// <summary>
        /// Closes this page in the same way as the Cancel toolbar item.
        /// </summary>
        async void ClosePage() {
			await Navigation.PopModalAsync();
        }
                
	}
}
