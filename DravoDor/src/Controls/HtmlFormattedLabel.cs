/*
 * Label subclass that adds nothing beyond the base constructor.
 */
using Xamarin.Forms;

namespace DravoDor.Controls
{
    public class HtmlFormattedLabel : Label
    {
        public HtmlFormattedLabel() : base () {}
      
    }
}
