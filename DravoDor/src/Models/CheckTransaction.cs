/*
 * Reads a transaction check reply: the shared code, msg and debugmsg envelope, with a resdata
 * object that holds only a status string.
 */
namespace DravoDor.Models
{
    public class CheckTransactionResponse : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public CheckTransactionResponseRes resdata { get; set; }
    }

    public class CheckTransactionResponseRes : BaseDataObject
    {
        public string status { get; set; }
    }
}
