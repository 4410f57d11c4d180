/*
 * Shapes the server's reply about a ride in progress. The code, msg and debugmsg envelope wraps
 * the ride's order number, account efid, open time, type, bike number and QR code, all kept as
 * strings.
 */
namespace DravoDor.Models
{
    public class ActiveRideInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public ActiveRideDetail resdata { get; set; }
    }

    public class ActiveRideDetail : BaseDataObject
    {
        public string c_id { get; set; }
        public string c_orderno { get; set; }
        public string c_efid { get; set; }
        public string c_opentime { get; set; }
        public string c_type { get; set; }
        public string c_bikeno { get; set; }
        public string c_qrcode { get; set; }
    }

}
