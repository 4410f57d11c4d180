/*
 * Carries only the code, msg and debugmsg envelope, for replies without data.
 */
using Xamarin.Forms;

namespace DravoDor.Models
{
    public class PostResponse : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }
    }

}
