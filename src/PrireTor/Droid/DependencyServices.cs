/*
 * Android implementations of four services that shared code fetches by interface through
 * Xamarin.Forms' DependencyService, registered by the assembly attributes below. They supply the
 * package name, the base URL of the bundled assets, a keyboard click sound and hiding the soft
 * keyboard. The last two find the activity through the CurrentActivity plugin at the moment of the
 * call.
 */
using GSystem;
using Android.Views.InputMethods;
using Android.Views;

[assembly: Xamarin.Forms.Dependency(typeof(PrireTor.Droid.PackageNameDroid))]
[assembly: Xamarin.Forms.Dependency(typeof(PrireTor.Droid.AndroidKeyboardClick))]
[assembly: Xamarin.Forms.Dependency(typeof(PrireTor.Droid.AndroidForceKeyboardDismissalService))]
[assembly: Xamarin.Forms.Dependency(typeof(PrireTor.Droid.BaseUrlDroid))]

namespace PrireTor.Droid
{
    public class PackageNameDroid : IPackageName
    {
        public PackageNameDroid()
        {
        }
        public string PackageName => global::Android.App.Application.Context.PackageName;
    }
    // The app's Android assets, where the help pages live.
    public class BaseUrlDroid : IBaseUrl
    {
        public string Get()
        {
            // The trailing slash lets a page's file name be appended directly.
            return "file:///android_asset/";
        }
    }
    public class AndroidKeyboardClick : IKeyboardClick
    {
        public global::Android.Views.View root;
        /// <summary>
        /// The content view is looked up on each click, so the click plays on the activity that is
        /// current now.
        /// </summary>
        public void KeyboardClick()
        {
            root = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.FindViewById(global::Android.Resource.Id.Content);
            // Android plays this only when sound effects are enabled for the view and touch sounds
            // are on in the system settings.
            root.PlaySoundEffect(SoundEffects.Click);
        }

    }
    public class AndroidForceKeyboardDismissalService : IForceKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
            var context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ApplicationContext;
            var inputMethodManager = InputMethodManager.FromContext(context);
            // NotAlways leaves open a keyboard that was shown with the forced flag; the decor
            // view's token names the activity's window.
            inputMethodManager.HideSoftInputFromWindow(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);
        }
    }
}
