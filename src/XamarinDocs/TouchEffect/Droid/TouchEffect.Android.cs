using System;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamarinDocs.TouchEffect.Droid;
using TouchTracking;
using System.Linq;

[assembly: ResolutionGroupName("XamarinDocs")]
[assembly: ExportEffect(typeof(XamarinDocs.TouchEffect.Droid.TouchEffect), "TouchEffect")]
namespace XamarinDocs.TouchEffect.Droid
{
    /// <summary>
    /// Android half of TouchTracking.TouchEffect. It is found through the "XamarinDocs" group and
    /// the "TouchEffect" name exported above.
    /// </summary>
    public class TouchEffect : PlatformEffect
    {
        Android.Views.View view;
        Xamarin.Forms.View formsView;
        TouchTracking.TouchEffect touchEffect;

        protected override void OnAttached()
        {
            // Get the Android View corresponding to the Element that the effect is attached to
            view = Control == null ? Container : Control;

            // Get access to the TouchEffect class in the .NET Standard library
            touchEffect = (TouchTracking.TouchEffect)Element.Effects.FirstOrDefault(e => e is TouchTracking.TouchEffect);

            // Without a shared TouchEffect or a native view no handler is attached and OnTouch
            // never runs. Invoke can therefore rely on formsView and touchEffect being set.
            if (touchEffect != null && view != null)
            {
                formsView = (Xamarin.Forms.View)Element;

                // Set event handler on View
                view.Touch += OnTouch;
            }
        }

        protected override void OnDetached()
        {
            if (view != null)
                view.Touch -= OnTouch;
        }

        private void OnTouch(object sender, System.EventArgs args)  // Method that runs for Android touch events
        {
            MotionEvent motionEvent = ((Android.Views.View.TouchEventArgs)args).Event;
            // Every other action, including a second finger's pointer down and up, is reported as
            // Cancel.
            switch (motionEvent.ActionMasked)
            {
                case MotionEventActions.Down:
                    Invoke(TouchActionType.Pressed, motionEvent);
                    break;
                case MotionEventActions.Move:
                    Invoke(TouchActionType.Moved, motionEvent);
                    break;
                case MotionEventActions.Up:
                    Invoke(TouchActionType.Released, motionEvent);
                    break;
                case MotionEventActions.Cancel:
                default:
                    Invoke(TouchActionType.Cancelled, motionEvent);
                    break;
            }
        }

        /// <summary>
        /// IsInContact is always true here, even for Up and Cancel.
        /// </summary>
        private void Invoke(TouchActionType touchActionType, MotionEvent motionEvent)
        {
            // GetX and GetY are pixels in the view; the view's units are pixels over the density.
            float density = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Resources.DisplayMetrics.Density;
            int x = (int)(motionEvent.GetX(motionEvent.ActionIndex) / density);
            int y = (int)(motionEvent.GetY(motionEvent.ActionIndex) / density);

            // Call the method
            touchEffect.OnTouchAction(formsView,
                new TouchActionEventArgs(motionEvent.GetPointerId(motionEvent.ActionIndex),
                                         touchActionType,
                                         new Point(x, y),
                                         true));
        }
    }
}
