/*
 * Shapes the JSON reply to the ride-open request: a status code and messages, plus an inner object
 * holding the open key, ride id and order number.
 */
using System.Net.Http;
using DravoDor.Models;

namespace DravoDor.Views.Unlock
{
    public class BikeReleaseInfo : BaseDataObject
    {
        public BikeReleaseInfo()
        {
        }

		/// <summary>
		/// The unlock view model treats only "0" as success and shows msg to the user for any other
		/// value.
		/// </summary>
		public string code { get; set; }
		public string msg { get; set; }
		public string debugmsg { get; set; }
        public BikeReleaseResData resdata { get; set; }
    }

	public class BikeReleaseResData : BaseDataObject
	{
        public string openkey { get; set; }
        public string rideid { get; set; }
        public string orderno { get; set; }
	}
}
