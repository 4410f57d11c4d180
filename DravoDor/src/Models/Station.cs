/*
 * Holds the station list reply. resdata is an observable collection of StationDetail, each with an
 * id, name, longitude, latitude, capacity, available bikes and volt, all as strings that callers
 * must parse.
 */
using System.Collections.ObjectModel;
using MvvmHelpers;
using Newtonsoft.Json;

namespace DravoDor.Models
{
    public class StationInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public ObservableCollection<StationDetail> resdata { get; set; }
    }

    public class StationDetail : BaseDataObject
    {
        public string StId { get; set; }
        public string name { get; set; }
        public string lng { get; set; }
        public string lat { get; set; }
        public string capacity { get; set; }
        public string availbike { get; set; }
        public string volt { get; set; }
    }
}
