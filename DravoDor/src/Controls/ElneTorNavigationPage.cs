/*
 * Wraps a page in a navigation page whose bar colours depend on the platform. Every constructor
 * runs Init first and then copies the root page's Title and Icon onto the wrapper.
 */
using Xamarin.Forms;

namespace DravoDor.Controls
{
    public class ElneTorNavigationPage : NavigationPage
    {
        public ElneTorNavigationPage(Page root) : base(root)
        {
            Init();

            Title = root.Title;
            Icon = root.Icon;
        }

        public ElneTorNavigationPage(Page root, Color color) : base(root)
        {
            Init();

            Title = root.Title;
            Icon = root.Icon;
            // Init has already set the bar colour, so assigning the caller's colour afterwards
            // overrides the platform default.
            BarBackgroundColor = color;

        }

        public ElneTorNavigationPage()
        {
            Init();


        }

        void Init()
        {

            // On platforms other than iOS, the "Primary" and "NavigationText" resources are read
            // from the running application and cast to Color, so both must already be defined as
            // colours when any of these pages is built.
            if (Device.OS == TargetPlatform.iOS)
            {
                BarBackgroundColor = Color.FromHex("FAFAFA");
            }
            else
            {
                BarBackgroundColor = (Color)Application.Current.Resources["Primary"];
                BarTextColor = (Color)Application.Current.Resources["NavigationText"];
            }


        }
    }
}
