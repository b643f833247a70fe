/*
 * The launcher activity sets up the CurrentActivity plugin and Xamarin.Forms, records the screen
 * width and then loads App.
 */
using Android.App;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;
using GApp;

namespace PrireTor.Droid
{
    [Activity(Label = "Griddler", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            // This has to run before new App(), because the game it starts reads this width.
            App.m_deviceWidth = Resources.DisplayMetrics.WidthPixels;
            LoadApplication(new App());
        }
    }
}
