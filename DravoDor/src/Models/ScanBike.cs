/*
 * Models replies around unlocking a bike. ScanBikeInfo wraps the BikeDetail for a scanned QR code:
 * station, lock and bike numbers, unit price, free time, timestamp and open key, all as strings.
 * AdInfo stands apart, with error and message fields plus an image, link, name, description and
 * action for an advert.
 */
namespace DravoDor.Models
{
    public class ScanBikeInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public BikeDetail resdata { get; set; }
    }

    public class AdInfo : BaseDataObject
    {
        public string error { get; set; }

        public string message { get; set; }

        public string imageurl { get; set; }

        public string url { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public string action { get; set; }
    }

    public class BikeDetail : BaseDataObject
    {
        public string qrcode { get; set; }
        public string stationName { get; set; }
        public string lockNo { get; set; }
        public string bikeNo { get; set; }
      
        public string unitPrice { get; set; }
        public string freeTime { get; set; }
        public string timestamp { get; set; }
        public string openKey { get; set; }
    }
}
