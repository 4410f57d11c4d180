/*
 * Holds the error code and message fields from a backend JSON reply.
 */
using DravoDor.Models;

namespace DravoDor.Helper
{
    public class ResidInfo : BaseDataObject
    {
        public string error { get; set; }

        public string message { get; set; }
    }
}
