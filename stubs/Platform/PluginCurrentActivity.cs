// Stand-in for Plugin.CurrentActivity (CrossCurrentActivity).
namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; set; }

        void Init(Android.App.Activity activity, Android.OS.Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        public Android.App.Activity Activity { get; set; }

        /// <summary>
        /// Only stores the activity, ignoring the bundle, whereas the plugin also registers
        /// lifecycle callbacks.
        /// </summary>
        public void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            Activity = activity;
        }
    }
}
