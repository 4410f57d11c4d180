using Com.Braintreepayments.Api.Dropin;
using DravoDor.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(DravoDor.Droid.Services.BTPaymentService))]

namespace DravoDor.Droid.Services
{
    /// <summary>
    /// Opens the Braintree drop-in; MainActivity.OnActivityResult sends its answer as "BTCardSelected".
    /// </summary>
    public class BTPaymentService : IBTPayment
    {
        public const int DropInRequestCode = 1001;

        public void StartDropIn(string Token) => MainActivity.Current.StartActivityForResult(
            new DropInRequest().ClientToken(Token).GetIntent(MainActivity.Current), DropInRequestCode);
    }
}
