/*
 * Holds the code, msg and debugmsg fields of a package clear response.
 */
using DravoDor.Models;

namespace DravoDor.Views.MyPackages
{
    public class ClearPackageInfo : BaseDataObject
    {
        public string code { get; set; }
        public string msg { get; set; }
        public string debugmsg { get; set; }
    }
}
