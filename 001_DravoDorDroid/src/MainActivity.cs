using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DravoDor.Droid
{
    /// <summary>
    /// The app's start: sets up Xamarin.Forms and loads the shared App.
    /// </summary>
    [Activity(Label = "ElneTor", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            LoadApplication(new DravoDor.UI.App());
        }
    }
}
