/*
 * Describes a family plan response. FamilyPlanInfo carries a code, msg and debugmsg, with its
 * payload in resdata, a FamilyPlanDetail holding a total and a list of MemberDetail entries. Every
 * field is kept as a string, including counts, totals and flags, so any arithmetic or comparison
 * needs parsing first. MemberDetail adds two computed read-only properties for display.
 */
namespace DravoDor.UI.Models
{
    public class MemberDetail: DravoDor.Models.BaseDataObject
    {
        public string efid { set; get; }
        public string email { set; get; }
        public string mobile { set; get; }
        public string sex { set; get; }
        public string firstName { set; get; }
        public string lastname { set; get; }
        public string customerId { set; get; }
        public string avatar { set; get; }
        public string nickname { set; get; }
        public string regtime { set; get; }
        public string state { set; get; }
        public string nationality { set; get; }
        public string nationalityName { set; get; }
        public string emName { set; get; }
        public string emMobile { set; get; }
        public string certType { set; get; }
        public string certNo { set; get; }
        public string birth { set; get; }
        public string account { set; get; }
        public string totalCount { set; get; }
        public string totalTime { set; get; }
        public string totalKm { set; get; }
        public string totalRecharge { set; get; }
        public string totalMoney { set; get; }
        public string deposit { set; get; }
        public string lcb { set; get; }
        public string tb { set; get; }
        public string payment_gateway { set; get; }
        public string stripe_customerId { set; get; }
        public string poid { set; get; }
        public string familyplan { set; get; }

        /// <summary>
        /// Joins the two names with one space; C# treats a null part as empty, so a missing first
        /// name yields a leading space.
        /// </summary>
        public string FullName { get { return firstName + " " + lastname; } }
        /// <summary>
        /// Only the exact text "0" maps to Male; any other value, including null or empty, reports
        /// Female.
        /// </summary>
        public string Sex
        {
            get
            {
                if (sex == "0")
                {
                    return "Male";
                }
                else
                {
                    return "Female";
                }
            }
        }

        /// <summary>
        /// Defaults to "0" until assigned, unlike the other fields, which start null.
        /// </summary>
        public string enableLinkCredit { set; get; } = "0";
    }

    public class FamilyPlanInfo: DravoDor.Models.BaseDataObject
    {
        public string code { set; get; }
        public string msg { set; get; }
        public string debugmsg { set; get; }
        public FamilyPlanDetail resdata { set; get; }
    }

    public class FamilyPlanDetail : DravoDor.Models.BaseDataObject
    {
        public string total { set; get; }
        public System.Collections.ObjectModel.ObservableCollection<MemberDetail> list { set; get; }
    }
}
