/*
 * Models ride history and ride route replies. AllRideInfo wraps a paged list of MyRideDetail,
 * whose read-only properties format fee, times, duration and station names for display. RideRoute
 * instead uses error and message fields, with a RideInfo summary and a set of latitude/longitude
 * points.
 */
using System;
using System.Collections.ObjectModel;

namespace DravoDor.Models
{
    public class AllRideInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public AllRideResData resdata { get; set; }
    }

    public class AllRideResData : BaseDataObject
    {
        public string total { get; set; }

        public string page { get; set; }

        public ObservableCollection<MyRideDetail> list { get; set; }
    }

    public class MyRideDetail : BaseDataObject
    {
        public string efid { get; set; }
        public string citycode { get; set; }
        public string shedid { get; set; }
        public string shedname { get; set; }
        public string lockno { get; set; }
        public string rshedid { get; set; }
        public string rshedname { get; set; }
        public string rlockno { get; set; }
        public string bikeno { get; set; }
        public string ltime { get; set; }
        public string rtime { get; set; }
        public string fee { get; set; }
        public string duration { get; set; }
        public string poid { get; set; }
        public string orderno { get; set; }
        public string type { get; set; }

        /// <summary>
        /// Prefixes the raw fee with RM and no space, so fee "3.50" gives "RM3.50".
        /// </summary>
        public string RideFee
        {
            get
            {
                return "RM" + fee;
            }
        }

        /// <summary>
        /// ltime holds the start and rtime the end. Each getter parses its value again with the
        /// current culture, so a null or unparseable value throws on read.
        /// </summary>
        public string RideStartDate
        {
            get
            {
                return DateTime.Parse(ltime).ToShortDateString();
            }
        }

        public string RideStartTime
        {
            get
            {
                return DateTime.Parse(ltime).ToShortTimeString();
            }
        }
        public string RideEndDate
        {
            get
            {
                return DateTime.Parse(rtime).ToShortDateString();
            }
        }

        public string RideEndTime
        {
            get
            {
                return DateTime.Parse(rtime).ToShortTimeString();
            }
        }

        /// <summary>
        /// Appends mins with no space, so duration "15" gives "15mins".
        /// </summary>
        public string RideDuration
        {
            get
            {
                return duration + "mins";
            }
        }

        /// <summary>
        /// shedname is the start station and rshedname the return station; these getters pass them
        /// through for binding.
        /// </summary>
        public string RideStartStation
        {
            get
            {
                return shedname;
            }
        }

        public string RideEndStation
        {
            get
            {
                return rshedname;
            }
        }

        /// <summary>
        /// Parses both timestamps and joins their short times with a dash, for example "9:05 AM -
        /// 9:40 AM" in an en-US culture. Dates are dropped, so a ride that crosses midnight shows
        /// only clock times.
        /// </summary>
        public string RideDurationTime
        {
            get
            {
                DateTime startDate = DateTime.Parse(ltime);
                DateTime endDate = DateTime.Parse(rtime);
                return startDate.ToShortTimeString() + " - " + endDate.ToShortTimeString();
            }
        }
    }

    public class RideRoute : BaseDataObject
    {
        public string error { get; set; }

        public string message { get; set; }

        public RideInfo ride_info { get; set; }

        /// <summary>
        /// Route points stay as strings in the order the JSON lists them, for the caller to parse
        /// into coordinates.
        /// </summary>
        public ObservableCollection<RideRouteDetail> ride_route { get; set; }
    }

    public class RideInfo : BaseDataObject
    {
        public string id { get; set; }

        public string efid { get; set; }

        public string distance { get; set; }

        public string orderno { get; set; }

        public string started_at { get; set; }

        public string ended_at { get; set; }

        public string route_image { get; set; }

        public string status { get; set; }
    }

    public class RideRouteDetail : BaseDataObject
    {
        public string latitude { get; set; }

        public string longitude { get; set; }
    }

}
