/*
 * Models package list replies. AllPackageInfo wraps a paged result whose total and page stay
 * strings beside an observable list of PackageDetail. AllAvaiablePackageInfo puts the
 * PackageDetail collection straight into resdata. ObservableCollection lets bound UI lists follow
 * later adds and removes.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace DravoDor.Models
{
    public class AllPackageInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public AllPackageResData resdata { get; set; }
    }

    public class AllAvaiablePackageInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public ObservableCollection<PackageDetail> resdata { get; set; }
    }

    public class AllPackageResData : BaseDataObject
    {
        public string total { get; set; }

        public string page { get; set; }

        public ObservableCollection<PackageDetail> list { get; set; }
    }
}
