// Stand-in for the parts of Xamarin.Android (Android.*, Java.Lang, AndroidX) that the game calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        static long s_nextHandle = 1;

        /// <summary>
        /// Handle is only a counter that starts at one here, not a reference to a Java object as in
        /// Xamarin.Android.
        /// </summary>
        public Object()
        {
            Handle = new IntPtr(Interlocked.Increment(ref s_nextHandle));
        }

        public IntPtr Handle { get; }

        /// <summary>
        /// Does nothing here, whereas in Xamarin.Android disposing releases the reference to the
        /// Java object.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Java.Lang.Reflect
{
    internal class Placeholder
    {
    }
}

namespace AndroidX.Core.Content
{
    internal class Placeholder
    {
    }
}

namespace Android.Hardware
{
    internal class Placeholder
    {
    }
}

namespace Android.Icu.Text
{
    internal class Placeholder
    {
    }
}

namespace Android.Widget
{
    internal class Placeholder
    {
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// These are fixed defaults here, whereas on a device the system fills the metrics in from
        /// the display.
        /// </summary>
        public float Density { get; set; } = 1f;
        public int WidthPixels { get; set; } = 1024;
        public int HeightPixels { get; set; } = 768;
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Resources(Android.Util.DisplayMetrics displayMetrics)
        {
            DisplayMetrics = displayMetrics;
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Context(string packageName, Android.Util.DisplayMetrics displayMetrics)
        {
            PackageName = packageName;
            Resources = new Android.Content.Res.Resources(displayMetrics);
        }

        public virtual string PackageName { get; set; }

        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;

        public virtual Android.Content.Res.Resources Resources { get; set; }
    }
}

namespace Android.App
{
    public static class Application
    {
        // Set by the device program before the activity starts.
        public static Android.Content.Context Context { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public int ConfigurationChanges { get; set; }
    }

    public class Activity : Android.Content.Context
    {
        public Activity()
            : base(Application.Context?.PackageName,
                   Application.Context?.Resources.DisplayMetrics ?? new Android.Util.DisplayMetrics())
        {
            Window = new Android.Views.Window();
        }

        public Android.Views.Window Window { get; }

        /// <summary>
        /// Only the content id gives a view here and any other id gives null, whereas Android
        /// searches the window's whole view hierarchy.
        /// </summary>
        public Android.Views.View FindViewById(int id)
        {
            return id == Android.Resource.Id.Content ? Window.Content : null;
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }
    }
}

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6,
    }

    public enum SoundEffects
    {
        Click = 0,
    }

    public class MotionEvent : Java.Lang.Object
    {
        static readonly Stack<MotionEvent> s_pool = new Stack<MotionEvent>();

        float m_x;
        float m_y;

        MotionEvent()
        {
        }

        public MotionEventActions ActionMasked { get; private set; }
        /// <summary>
        /// Every event here has a single pointer with index and id 0, whereas Android events can
        /// carry several pointers.
        /// </summary>
        public int ActionIndex => 0;
        public float RawX { get; private set; }
        public float RawY { get; private set; }
        public int PointerCount => 1;

        // One pointer (id 0): (x, y) in the view, (rawX, rawY) on the screen. As on Android, events
        // come from a pool, so an event recycled before the next is obtained is the same object.
        public static MotionEvent Obtain(MotionEventActions action, float x, float y, float rawX, float rawY)
        {
            MotionEvent e;
            lock (s_pool)
            {
                e = s_pool.Count > 0 ? s_pool.Pop() : new MotionEvent();
            }
            e.ActionMasked = action;
            e.m_x = x;
            e.m_y = y;
            e.RawX = rawX;
            e.RawY = rawY;
            return e;
        }

        public void Recycle()
        {
            lock (s_pool)
            {
                s_pool.Push(this);
            }
        }

        public float GetX()
        {
            return m_x;
        }

        public float GetY()
        {
            return m_y;
        }

        public float GetX(int pointerIndex)
        {
            CheckPointer(pointerIndex);
            return m_x;
        }

        public float GetY(int pointerIndex)
        {
            CheckPointer(pointerIndex);
            return m_y;
        }

        public int GetPointerId(int pointerIndex)
        {
            CheckPointer(pointerIndex);
            return 0;
        }

        static void CheckPointer(int pointerIndex)
        {
            if (pointerIndex != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pointerIndex));
            }
        }
    }

    public class View : Java.Lang.Object
    {
        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e)
            {
                Event = e;
            }

            public MotionEvent Event { get; }
            public bool Handled { get; set; } = true;
        }

        public event EventHandler<TouchEventArgs> Touch;

        public Android.OS.IBinder WindowToken { get; internal set; }

        public int SoundEffectsPlayed { get; private set; }

        /// <summary>
        /// Only counts the call and plays no sound, unlike Android.
        /// </summary>
        public void PlaySoundEffect(SoundEffects soundConstant)
        {
            SoundEffectsPlayed++;
        }

        // The device program delivers a touch through this; returns whether a handler took it.
        public bool DispatchTouchEvent(MotionEvent e)
        {
            EventHandler<TouchEventArgs> handler = Touch;
            if (handler == null)
            {
                return false;
            }
            TouchEventArgs args = new TouchEventArgs(e);
            handler(this, args);
            return args.Handled;
        }
    }

    public class ViewGroup : View
    {
    }

    public class Window : Java.Lang.Object
    {
        public Window()
        {
            DecorView = new ViewGroup { WindowToken = new Android.OS.Binder() };
            Content = new ViewGroup { WindowToken = DecorView.WindowToken };
        }

        public View DecorView { get; }

        internal View Content { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Returns a new, unconnected manager on each call rather than the system's input method
        /// service.
        /// </summary>
        public static InputMethodManager FromContext(Android.Content.Context context)
        {
            return new InputMethodManager();
        }

        /// <summary>
        /// Always returns true and hides nothing, whatever token and flags are given.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            return true;
        }
    }
}
