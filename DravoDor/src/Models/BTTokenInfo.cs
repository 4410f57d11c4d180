/*
 * Holds a server reply whose resdata carries a client token and a token id, beside the same code
 * and message envelope as other replies.
 */
namespace DravoDor.Models
{
    public class BTTokenInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public BTToken resdata { get; set; }
    }

    public class BTToken : BaseDataObject
    {
        public string clientToken { get; set; }
        public string tokenId { get; set; }
    }
}
