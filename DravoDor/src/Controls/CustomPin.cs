/*
 * Map pin carrying a URL, a System.Drawing colour and string Title and Tag; Tag hides the
 * inherited member.
 */
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DravoDor.Controls
{
    public class CustomPin : Pin
    {
        public string Url { get; set; }

        public System.Drawing.Color PinColor { get; set; } 
        public string Title { get; set; }
        public new string Tag { get; set; }
    }
}
