// Stand-in for the Braintree drop-in UI for Android (billing): the card form a phone would open. Like all
// billing here it takes no payment: it answers cancelled. Only a test may hand it a nonce to answer with.
using Android.App;
using Android.Content;
using Android.OS;
using Com.Braintreepayments.Api.Models;

namespace Com.Braintreepayments.Api.Dropin
{
    public class DropInRequest : Java.Lang.Object
    {
        string clientToken;

        public DropInRequest ClientToken(string clientToken)
        {
            this.clientToken = clientToken;
            return this;
        }

        public Intent GetIntent(Context context) => new Intent(context, typeof(DropInActivity)).PutExtra("client_token", clientToken);
    }

    public class DropInResult : Java.Lang.Object
    {
        public const string ExtraDropInResult = "com.braintreepayments.api.dropin.EXTRA_DROP_IN_RESULT";

        public PaymentMethodNonce PaymentMethodNonce { get; internal set; }
    }

    public class DropInActivity : Activity
    {
        /// <summary>Set only by tests: the nonce of a card "picked" in the form; otherwise it is cancelled.</summary>
        public static string TestNonce;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            if (TestNonce == null)
                SetResult(Result.Canceled);
            else
                SetResult(Result.Ok, new Intent().PutExtra(DropInResult.ExtraDropInResult,
                    new DropInResult { PaymentMethodNonce = new PaymentMethodNonce(TestNonce) }));
            Finish();
        }
    }
}

namespace Com.Braintreepayments.Api.Models
{
    public class PaymentMethodNonce : Java.Lang.Object
    {
        internal PaymentMethodNonce(string nonce) => Nonce = nonce;

        public string Nonce { get; }
    }
}
