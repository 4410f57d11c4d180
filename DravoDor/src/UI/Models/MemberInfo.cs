/*
 * Reply envelope with a code, user and debug messages, and a MemberDetail in resdata.
 */
namespace DravoDor.UI.Models
{
    public class MemberInfo : DravoDor.Models.BaseDataObject
    {
        public string code { set; get; }
        public string msg { set; get; }
        public string debugmsg { set; get; }
        public MemberDetail resdata { set; get; }
    }
}
