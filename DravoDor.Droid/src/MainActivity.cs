using Android.App;
using Android.Content;
using Android.OS;
using Com.Braintreepayments.Api.Dropin;
using DravoDor.Droid.Services;
using DravoDor.Interface;
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DravoDor.Droid
{
    /// <summary>
    /// The app's start: sets up Xamarin.Forms and loads the shared App.
    /// </summary>
    [Activity(Label = "ElneTor", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>The running activity: the head's services start intents and bind through it.</summary>
        internal static MainActivity Current { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Current = this;
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            LoadApplication(new DravoDor.UI.App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The drop-in's answer: the picked card's nonce, or "" when cancelled (the callers wait for a nonce).
            if (requestCode == BTPaymentService.DropInRequestCode)
                MessagingService.Current.SendMessage(MessageKeys.BTCardSelected, new BTCardResult
                {
                    PaymentNouce = resultCode == Result.Ok ? ((DropInResult)data.GetParcelableExtra(DropInResult.ExtraDropInResult)).PaymentMethodNonce.Nonce : ""
                });
        }
    }
}
