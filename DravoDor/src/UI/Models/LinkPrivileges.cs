/*
 * Shapes for a privilege list reply: an error string plus an observable list of places, whose
 * coordinates arrive as text.
 */
using System.Collections.ObjectModel;

namespace DravoDor.UI.Models
{
    public class LinkPrivileges : DravoDor.Models.BaseDataObject
    {
        public string error { set; get; }
        public ObservableCollection<LinkPrivilegesDetail> link_privileges { set; get; }
    }

    public class LinkPrivilegesDetail : DravoDor.Models.BaseDataObject
    {
        public string id { set; get; }
        public string name { set; get; }
        public string address { set; get; }
        public string promotion { set; get; }
        public string latitude { set; get; }
        public string longitude { set; get; }
        public string website { set; get; }
        public string logo { set; get; }
        /// <summary>
        /// The reply does not fill this; LPListViewModel sets it, e.g. "2.4km".
        /// </summary>
        public string Distance { set; get; }
    }
}
