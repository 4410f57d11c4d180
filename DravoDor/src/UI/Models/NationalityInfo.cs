/*
 * Models a nationality lookup response: the code, msg and debugmsg envelope, with resdata holding
 * a country list of id and English-name pairs plus an nDefault string, all as text.
 */
namespace DravoDor.UI.Models
{
    public class NationalityInfo : DravoDor.Models.BaseDataObject
    {
        public string code { set; get; }
        public string msg { set; get; }
        public string debugmsg { set; get; }
        public NationalityDetail resdata { set; get; }
    }

    public class NationalityDetail : DravoDor.Models.BaseDataObject
    {
        public System.Collections.ObjectModel.ObservableCollection<Nationality> country { set; get; }
        public string nDefault { set; get; }
    }

    public class Nationality : DravoDor.Models.BaseDataObject
    {
        public string id { set; get; }
        public string country_en { set; get; }
    }
}
