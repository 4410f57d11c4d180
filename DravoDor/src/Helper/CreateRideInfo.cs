/*
 * Data object of three strings: error, message and ride id.
 */
using DravoDor.Models;

namespace DravoDor.Helper
{
    public class CreateRideInfo : BaseDataObject
    {
        public string error { get; set; }
        public string message { get; set; }

        public string rideid { get; set; }
    }
}
