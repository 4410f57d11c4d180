/*
 * Models a login reply: the code, msg and debugmsg envelope wraps a LoginDetail with the account's
 * efid, contact details, names, customer id and poid. Every field is a string, so ids and numbers
 * keep whatever form the server sends.
 */
using Xamarin.Forms;

namespace DravoDor.Models
{
    public class LoginInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public LoginDetail resdata { get; set; }
    }

    public class LoginDetail : BaseDataObject
    {
        public string efid { get; set; }
        public string email { get; set; }
        public string mobile { get; set; }
        public string sex { get; set; }
        public string firstName { get; set; }
        public string lastname { get; set; }
		public string customerId { get; set; }
		public string poid { get; set; }
    }
}
