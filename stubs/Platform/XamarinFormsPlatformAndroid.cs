// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity, PlatformEffect).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
        // What the Android renderer does when an element with this effect gets its native view.
        public void Attach(Element element, global::Android.Views.View control, global::Android.Views.ViewGroup container)
        {
            Type baseType = typeof(PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>);
            typeof(Effect).GetProperty("Element").SetValue(this, element);
            baseType.GetProperty("Control").SetValue(this, control);
            baseType.GetProperty("Container").SetValue(this, container);
            typeof(Effect).GetMethod("SendAttached", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        // Raised when an activity has loaded its Xamarin.Forms application, so the host can show it.
        public static event EventHandler ApplicationLoaded;

        public Xamarin.Forms.Application FormsApplication { get; private set; }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            FormsApplication = application ?? throw new ArgumentNullException(nameof(application));
            ApplicationLoaded?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            global::Android.Util.DisplayMetrics metrics = activity.Resources.DisplayMetrics;
            Device.PlatformServices = new AndroidPlatformServices(SynchronizationContext.Current ?? new SynchronizationContext());
            Device.Info = new AndroidDeviceInfo(metrics);
            // The idiom is always Tablet here, whereas Xamarin.Forms chooses between phone and
            // tablet from the screen's size.
            Device.SetIdiom(TargetIdiom.Tablet);
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            IsInitialized = true;
        }
    }

    class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    class AndroidDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics m_metrics;

        public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            m_metrics = metrics;
            CurrentOrientation = metrics.WidthPixels >= metrics.HeightPixels ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(m_metrics.WidthPixels, m_metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(m_metrics.WidthPixels / m_metrics.Density, m_metrics.HeightPixels / m_metrics.Density);

        public override double ScalingFactor => m_metrics.Density;
    }

    class AndroidTicker : Ticker
    {
        readonly SynchronizationContext m_context;
        Timer m_timer;

        public AndroidTicker(SynchronizationContext context)
        {
            m_context = context;
        }

        protected override void EnableTimer()
        {
            // Ticks come from a 16 ms thread-pool timer that is posted to the captured context,
            // not from Android's frame callbacks.
            m_timer = new Timer(_ => m_context.Post(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            m_timer?.Dispose();
            m_timer = null;
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        readonly SynchronizationContext m_context;
        readonly int m_mainThreadId;
        readonly HashSet<Timer> m_timers = new HashSet<Timer>();

        public AndroidPlatformServices(SynchronizationContext context)
        {
            m_context = context;
            m_mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public bool IsInvokeRequired => Thread.CurrentThread.ManagedThreadId != m_mainThreadId;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, whereas Android reports the system's dark or light mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            m_context.Post(_ => action(), null);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker(m_context);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                case NamedSize.Subtitle:
                    return 16;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Always throws here, whereas the Android platform provides application storage.
            throw new NotSupportedException("No isolated storage on this stand-in.");
        }

        public void OpenUriAction(Uri uri)
        {
            // Only writes the link to the console, whereas Android opens it in another app.
            Console.WriteLine("OpenUri: " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => m_context.Post(__ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    lock (m_timers)
                    {
                        m_timers.Remove(timer);
                    }
                    timer.Dispose();
                }
            }, null));
            lock (m_timers)
            {
                m_timers.Add(timer);
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
        }

        // Native views measure their text; estimate it from the font size.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            if (view is Label label)
            {
                text = label.Text;
                fontSize = label.FontSize;
            }
            else if (view is Button button)
            {
                text = button.Text;
                fontSize = button.FontSize;
            }
            else if (view is Entry entry)
            {
                text = entry.Text ?? entry.Placeholder ?? "";
                fontSize = entry.FontSize;
            }
            if (text == null)
            {
                return new SizeRequest(new Size(40, 40));
            }
            double width = Math.Min(text.Length * fontSize * 0.6, widthConstraint);
            double height = Math.Min(fontSize * 1.4, heightConstraint);
            return new SizeRequest(new Size(width, height));
        }
    }
}
