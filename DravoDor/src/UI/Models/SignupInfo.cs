/*
 * Uses the same code, msg and debugmsg envelope as the other info models, with resdata holding a
 * signed-up user's identifiers and contact fields, a subset of those in MemberDetail.
 */
namespace DravoDor.UI.Models
{
    public class SignupInfo : DravoDor.Models.BaseDataObject
    {
        public string code { set; get; }
        public string msg { set; get; }
        public string debugmsg { set; get; }
        public SignupDetail resdata { set; get; }
    }

    public class SignupDetail : DravoDor.Models.BaseDataObject
    {
        public string efid { set; get; }
        public string email { set; get; }
        public string mobile { set; get; }
        public string sex { set; get; }
        public string firstName { set; get; }
        public string lastname { set; get; }
        public string customerId { set; get; }
        public string poid { set; get; }
    }
}
