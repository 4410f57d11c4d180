/*
 * Holds the reply to a package purchase. The code/msg envelope wraps a PackagePurchaseDetail with
 * order id and number, deposit, base time and unit, charge, insurance, recharge, payment type,
 * state, type and total. All amounts stay strings, so any arithmetic needs parsing by the caller.
 */
namespace DravoDor.Models
{
    public class PackagePurchaseInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public PackagePurchaseDetail resdata { get; set; }
    }

    public class PackagePurchaseDetail : BaseDataObject
    {
        public string orderId { get; set; }
        public string orderNo { get; set; }
        public string deposit { get; set; }
        public string basetime { get; set; }
        public string basetimeUnit { get; set; }
        public string chargeMin { get; set; }
        public string insurance { get; set; }
        public string recharge { get; set; }
        public string payType { get; set; }

        public string state { get; set; }

        public string type { get; set; }

        public string totalMoney { get; set; }
    }
}
