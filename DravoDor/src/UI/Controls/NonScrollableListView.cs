/*
 * A ListView subclass that always uses the RecycleElement caching strategy and sets a white
 * background on Windows and WinPhone.
 */
namespace DravoDor.UI.Controls
{
    public class NonScrollableListView : Xamarin.Forms.ListView
    {
        public NonScrollableListView() : base(Xamarin.Forms.ListViewCachingStrategy.RecycleElement)
        {
            if (Xamarin.Forms.Device.OS == Xamarin.Forms.TargetPlatform.Windows || Xamarin.Forms.Device.OS == Xamarin.Forms.TargetPlatform.WinPhone)
                BackgroundColor = Xamarin.Forms.Color.White;
        }
    }
}
