/*
 * Holds the code, msg and debugmsg fields read from the reset-password JSON reply.
 */
using DravoDor.Models;
using Newtonsoft.Json;

namespace DravoDor.Views.Login
{
    public class ResetPasswordInfo : BaseDataObject
    {
        public ResetPasswordInfo()
        {
        }

        public string code { get; set; }
        public string msg { get; set; }
        public string debugmsg { get; set; }
    }
}
