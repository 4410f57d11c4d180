// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView (the package is not served here): the
// camera preview that reports scanned codes. There is no camera: the phone stand-in calls
// RaiseScanResult when its camera "sees" a code, and the view reports it only while it is
// scanning and analysing, as the real one does.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(ZXing.Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        public static readonly BindableProperty IsTorchOnProperty =
            BindableProperty.Create(nameof(IsTorchOn), typeof(bool), typeof(ZXingScannerView), false);

        public event ScanResultDelegate OnScanResult;

        /// <summary>The camera is on.</summary>
        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>Frames are searched for codes.</summary>
        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public bool IsTorchOn
        {
            get => (bool)GetValue(IsTorchOnProperty);
            set => SetValue(IsTorchOnProperty, value && HasTorch);
        }

        /// <summary>The phone's camera has a flash light.</summary>
        public bool HasTorch => true;

        public void ToggleTorch() => IsTorchOn = !IsTorchOn;

        /// <summary>
        /// The camera saw a code. Reported through OnScanResult only while IsScanning and
        /// IsAnalyzing are both on; returns whether it was reported.
        /// </summary>
        public bool RaiseScanResult(ZXing.Result result)
        {
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (!IsScanning || !IsAnalyzing)
                return false;
            OnScanResult?.Invoke(result);
            return true;
        }
    }
}
