using Xamarin.Forms;

namespace DravoDor.Controls
{
    /// <summary>
    /// Entry subclass with no behaviour of its own.
    /// </summary>
    public class L_Entry : Entry
    {
        public L_Entry() : base () {}
    }
}
