/*
 * Wraps one AmazonIAP instance, created in the constructor and exposed read-only, through which
 * GInAppProducts reaches the Amazon store.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Java.Lang;
using Java.Lang.Reflect;
using com.amazon.device.iap.cpt;

namespace GSystem
{
    public class GInAppProductIapV2
    {
        public GInAppProductIapV2()
        {
            this.amazonIap = new AmazonIAP();
        }

        public AmazonIAP amazonIap { get; }
    }
}
