/*
 * Reads a promo code reply whose resdata holds one PackageId string beside the usual code and
 * message fields.
 */
using Xamarin.Forms;

namespace DravoDor.Models
{
    public class PromoCodeInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public PromoCodeDetail resdata { get; set; }
    }

    public class PromoCodeDetail : BaseDataObject
    {
        public string PackageId { get; set; }
    }
}
