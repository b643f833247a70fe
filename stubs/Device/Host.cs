// The device: starts the app as Android does and plays the screen, touch, web views and lifecycle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    public class Host
    {
        /// <summary>
        /// Android reports the real display's size and density; here the screen is always 1024 by
        /// 768 at density 1, as Start sets the display metrics.
        /// </summary>
        public const int ScreenWidth = 1024;
        public const int ScreenHeight = 768;

        static readonly FieldInfo s_routingInner = typeof(RoutingEffect).GetField("Inner", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly Dictionary<string, Type> m_effectTypes = new Dictionary<string, Type>();
        readonly Dictionary<VisualElement, Android.Views.View> m_touchViews = new Dictionary<VisualElement, Android.Views.View>();
        readonly HashSet<Effect> m_attachedEffects = new HashSet<Effect>();
        readonly HashSet<VisualElement> m_hooked = new HashSet<VisualElement>();
        readonly Dictionary<WebView, Browser> m_browsers = new Dictionary<WebView, Browser>();
        readonly Dictionary<SKCanvasView, SKImage> m_canvasImages = new Dictionary<SKCanvasView, SKImage>();

        MainLoop m_loop;
        Timer m_tick;
        Android.App.Activity m_activity;
        Page m_page;
        Entry m_focusedEntry;
        string m_assetsDir;
        bool m_layoutDirty;
        bool m_settlePosted;

        public Xamarin.Forms.Application App { get; private set; }
        public MainLoop Loop => m_loop;
        public bool Crashed => m_loop?.Crash != null;

        // Starts the app with its data in dataDir, as Android starts the launcher activity.
        public void Start(string dataDir)
        {
            // Laid out as Android's /data/data/<package>: the app's files folder is DIR/files.
            string files = Path.Combine(Path.GetFullPath(dataDir), "files");
            Directory.CreateDirectory(files);
            Xamarin.Essentials.FileSystem.AppDataDirectory = files;
            m_loop = new MainLoop();
            SKCanvasView.SurfaceInvalidated += (s, e) => PostSettle();
            FormsAppCompatActivity.ApplicationLoaded += OnApplicationLoaded;
            m_loop.Invoke(() =>
            {
                Android.Util.DisplayMetrics metrics = new Android.Util.DisplayMetrics { Density = 1, WidthPixels = ScreenWidth, HeightPixels = ScreenHeight };
                // The package name is read from an AndroidManifest.xml beside the binaries and is
                // empty when that file is missing, whereas an Android app always has a package
                // name.
                Android.App.Application.Context = new Android.Content.Context(ReadPackageName(), metrics);
                Assembly app = Assembly.Load("GApp");
                m_assetsDir = Path.Combine(Path.GetDirectoryName(app.Location), "Assets");
                Type launcher = app.GetTypes().First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
                m_activity = (Android.App.Activity)Activator.CreateInstance(launcher);
                FindExportedEffects();
                try
                {
                    // Only OnCreate runs. The activity's OnStart, OnResume, OnPause and OnStop are
                    // never called, so code in them is skipped; start, sleep and resume go
                    // straight to the Forms application instead.
                    launcher.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                        .Invoke(m_activity, new object[] { null });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                App?.SendStart();
                Settle();
            });
            m_tick = new Timer(_ => PostSettle(), null, 50, 50);
        }

        public void Stop()
        {
            m_tick?.Dispose();
            FormsAppCompatActivity.ApplicationLoaded -= OnApplicationLoaded;
            m_loop?.Stop();
        }

        public void Tap(double x, double y)
        {
            Gesture(new[] { (x, y), (x, y) });
        }

        // Down at the start, Moves up to the end point, and the Up there.
        public void Drag(double x1, double y1, double x2, double y2)
        {
            const int steps = 10;
            List<(double, double)> points = new List<(double, double)>();
            for (int i = 0; i <= steps; i++)
            {
                points.Add((x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps));
            }
            points.Add((x2, y2));
            Gesture(points);
        }

        // The keyboard: the focused entry gets the text.
        public void Type(string text)
        {
            Run(() =>
            {
                if (m_focusedEntry == null)
                {
                    throw new InvalidOperationException("No entry has the focus.");
                }
                // Replaces the entry's whole text in one change. Typing on Android inserts at the
                // cursor and changes the text a key at a time.
                m_focusedEntry.Text = text;
            });
        }

        // Lets the app run for the given time.
        public void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            Run(() => { });
        }

        public void Pause()
        {
            Run(() => App.SendSleep());
        }

        public void Resume()
        {
            Run(() => App.SendResume());
        }

        public void Network(bool on)
        {
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = on;
        }

        // Follows a link in the web view on screen.
        public void Link(string url)
        {
            Run(() =>
            {
                WebView view = Visible().Select(v => v.Element).OfType<WebView>().FirstOrDefault();
                if (view == null || !m_browsers.TryGetValue(view, out Browser browser))
                {
                    throw new InvalidOperationException("No web view on screen.");
                }
                browser.Link(url);
            });
        }

        // One line per visible view: type, bounds on screen, text, state; a list's rows below it.
        public string Screen()
        {
            StringBuilder text = new StringBuilder();
            Run(() =>
            {
                foreach ((VisualElement e, Rectangle r, int depth) in Visible())
                {
                    text.Append(new string(' ', depth * 2)).Append(e.GetType().Name)
                        .Append(FormattableString.Invariant($" {r.X:0},{r.Y:0} {r.Width:0}x{r.Height:0}"));
                    string label = TextOf(e);
                    if (label != null)
                    {
                        text.Append(" \"").Append(label.Replace("\n", "\\n")).Append('"');
                    }
                    if (!e.IsEnabled)
                    {
                        text.Append(" disabled");
                    }
                    if (e == m_focusedEntry)
                    {
                        text.Append(" focused");
                    }
                    if (e is Slider slider)
                    {
                        text.Append(FormattableString.Invariant($" value={slider.Value:0.###} ({slider.Minimum:0.###}..{slider.Maximum:0.###})"));
                    }
                    if (e is WebView web && m_browsers.TryGetValue(web, out Browser browser))
                    {
                        text.Append(" url=").Append(browser.Url).Append(" title=\"").Append(browser.Title).Append('"');
                    }
                    if (e is ListView list)
                    {
                        List<View> rows = Rows(list);
                        text.Append(" rows=").Append(rows.Count);
                        text.AppendLine();
                        for (int i = 0; i < rows.Count; i++)
                        {
                            text.Append(new string(' ', depth * 2 + 2)).Append("row ").Append(i).Append(':');
                            if (list.SelectedItem != null && rows[i] != null && rows[i].BindingContext == list.SelectedItem)
                            {
                                text.Append(" selected");
                            }
                            IEnumerable<VisualElement> cell = rows[i] == null ? Enumerable.Empty<VisualElement>() : Descendants(rows[i]);
                            foreach (Label l in cell.OfType<Label>().Where(l => l.IsVisible))
                            {
                                text.Append(" \"").Append(l.Text).Append('"');
                            }
                            text.AppendLine();
                        }
                        continue;
                    }
                    text.AppendLine();
                }
            });
            return text.ToString();
        }

        // A picture of the screen: the canvases at their bounds and the text of labels, entries, buttons.
        public void Shot(string path)
        {
            Run(() =>
            {
                using (SKBitmap bitmap = new SKBitmap(ScreenWidth, ScreenHeight))
                using (SKCanvas canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.White);
                    foreach ((VisualElement e, Rectangle r, int depth) in Visible())
                    {
                        Draw(canvas, e, new SKRect((float)r.Left, (float)r.Top, (float)r.Right, (float)r.Bottom));
                    }
                    using (SKImage image = SKImage.FromBitmap(bitmap))
                    using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
                    using (FileStream file = File.Create(path))
                    {
                        data.SaveTo(file);
                    }
                }
            });
        }

        // Runs one command line; returns what it prints, or null for quit.
        public string Run(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            string rest = words.Length > 1 ? words[1] : "";
            double[] numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : double.NaN)
                .ToArray();
            switch (words[0])
            {
                case "tap":
                    Need(numbers, 2);
                    Tap(numbers[0], numbers[1]);
                    return "";
                case "drag":
                    Need(numbers, 4);
                    Drag(numbers[0], numbers[1], numbers[2], numbers[3]);
                    return "";
                case "type":
                    Type(rest);
                    return "";
                case "wait":
                    Need(numbers, 1);
                    Wait((int)numbers[0]);
                    return "";
                case "screen":
                    return Screen();
                case "shot":
                    Shot(rest.Trim());
                    return "";
                case "link":
                    Link(rest.Trim());
                    return "";
                case "pause":
                    Pause();
                    return "";
                case "resume":
                    Resume();
                    return "";
                case "network":
                    if (rest.Trim() != "on" && rest.Trim() != "off")
                    {
                        throw new ArgumentException("network on|off");
                    }
                    Network(rest.Trim() == "on");
                    return "";
                case "quit":
                    return null;
                default:
                    throw new ArgumentException("Unknown command: " + words[0]);
            }
        }

        static void Need(double[] numbers, int count)
        {
            if (numbers.Length < count || numbers.Take(count).Any(double.IsNaN))
            {
                throw new ArgumentException("Expected " + count + " numbers.");
            }
        }

        // Runs an action on the main thread, then lets what it queued run and the screen settle.
        void Run(Action action)
        {
            m_loop.Invoke(action);
            m_loop.Invoke(Settle);
        }

        string ReadPackageName()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            return File.Exists(path) ? (string)XDocument.Load(path).Root.Attribute("package") : "";
        }

        void OnApplicationLoaded(object sender, EventArgs e)
        {
            if (sender != m_activity)
            {
                return;
            }
            App = ((FormsAppCompatActivity)sender).FormsApplication;
            App.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                {
                    Show(App.MainPage);
                }
            };
            Show(App.MainPage);
        }

        void Show(Page page)
        {
            m_page = page;
            if (page == null)
            {
                return;
            }
            page.DescendantAdded += (s, e) => TreeChanged();
            page.DescendantRemoved += (s, e) => TreeChanged();
            TreeChanged();
        }

        void TreeChanged()
        {
            m_layoutDirty = true;
            PostSettle();
        }

        void PostSettle()
        {
            if (m_settlePosted)
            {
                return;
            }
            m_settlePosted = true;
            m_loop.Post(_ => Settle(), null);
        }

        // What the Android renderers do between frames: native views for new elements, layout,
        // effects attached, and invalidated canvases painted.
        void Settle()
        {
            m_settlePosted = false;
            if (m_page == null)
            {
                return;
            }
            foreach (VisualElement e in Descendants(m_page))
            {
                e.IsPlatformEnabled = true;
            }
            if (m_layoutDirty)
            {
                m_layoutDirty = false;
                m_page.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
                m_page.ForceLayout();
                foreach (VisualElement e in Descendants(m_page))
                {
                    e.IsPlatformEnabled = true;
                    if (e is Layout layout)
                    {
                        layout.ForceLayout();
                    }
                }
            }
            foreach (VisualElement e in Descendants(m_page))
            {
                Hook(e);
                AttachEffects(e);
            }
            HashSet<SKCanvasView> shown = new HashSet<SKCanvasView>();
            foreach ((VisualElement e, Rectangle r, int depth) in Visible())
            {
                if (e is SKCanvasView canvas)
                {
                    shown.Add(canvas);
                    Paint(canvas, r);
                }
            }
            // Pictures of canvases no longer on screen are dropped; they are painted again if shown.
            foreach (SKCanvasView gone in m_canvasImages.Keys.Where(c => !shown.Contains(c)).ToList())
            {
                m_canvasImages[gone].Dispose();
                m_canvasImages.Remove(gone);
            }
        }

        // The visual tree in drawing order; a list's children are its rows, laid out one under another.
        IEnumerable<VisualElement> Descendants(VisualElement root)
        {
            yield return root;
            foreach (VisualElement child in Children(root))
            {
                foreach (VisualElement e in Descendants(child))
                {
                    yield return e;
                }
            }
        }

        IEnumerable<VisualElement> Children(VisualElement e)
        {
            if (e is ListView list)
            {
                // Every row is built and laid out at its index times the row height, with no
                // scrolling or recycling. Rows below the list's bottom therefore still count as on
                // screen and can be tapped, while Android's ListView has views only for the rows
                // it shows.
                List<View> rows = Rows(list);
                double height = RowHeight(list);
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i] != null)
                    {
                        rows[i].IsPlatformEnabled = true;
                        rows[i].Layout(new Rectangle(0, i * height, Math.Max(list.Width, 0), height));
                        yield return rows[i];
                    }
                }
                yield break;
            }
            foreach (Element child in ((IElementController)e).LogicalChildren.ToList())
            {
                if (child is VisualElement visual)
                {
                    yield return visual;
                }
            }
        }

        static List<View> Rows(ListView list)
        {
            TemplatedItemsList<ItemsView<Cell>, Cell> items = list.TemplatedItems;
            List<View> rows = new List<View>();
            for (int i = 0; i < items.Count; i++)
            {
                rows.Add((items[i] as ViewCell)?.View);
            }
            return rows;
        }

        static double RowHeight(ListView list)
        {
            return list.RowHeight > 0 ? list.RowHeight : 40;
        }

        // The visible, laid out views with their bounds on screen and depth, in drawing order.
        IEnumerable<(VisualElement Element, Rectangle Bounds, int Depth)> Visible()
        {
            return m_page == null ? Enumerable.Empty<(VisualElement, Rectangle, int)>() : Visible(m_page, Point.Zero, 0);
        }

        IEnumerable<(VisualElement, Rectangle, int)> Visible(VisualElement e, Point origin, int depth)
        {
            if (!e.IsVisible || e.Width < 0 || e.Height < 0)
            {
                yield break;
            }
            Rectangle bounds = new Rectangle(origin.X + e.X + e.TranslationX, origin.Y + e.Y + e.TranslationY, e.Width, e.Height);
            yield return (e, bounds, depth);
            foreach (VisualElement child in Children(e))
            {
                foreach ((VisualElement, Rectangle, int) item in Visible(child, bounds.Location, depth + 1))
                {
                    yield return item;
                }
            }
        }

        void Hook(VisualElement e)
        {
            if (!m_hooked.Add(e))
            {
                return;
            }
            if (e is Entry entry)
            {
                entry.FocusChangeRequested += OnFocusChangeRequested;
            }
            if (e is WebView web)
            {
                m_browsers[web] = new Browser(web, m_assetsDir);
            }
        }

        // The Android entry takes the focus it is asked for; the keyboard then types into it.
        void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            Entry entry = (Entry)sender;
            if (args.Focus)
            {
                if (m_focusedEntry != null && m_focusedEntry != entry)
                {
                    SetFocused(m_focusedEntry, false);
                }
                m_focusedEntry = entry;
                SetFocused(entry, true);
            }
            else
            {
                if (m_focusedEntry == entry)
                {
                    m_focusedEntry = null;
                }
                SetFocused(entry, false);
            }
            // Focus is always granted and no soft keyboard appears, whereas on Android focusing an
            // entry opens the keyboard unless something hides it.
            args.Result = true;
        }

        static void SetFocused(VisualElement e, bool focused)
        {
            ((IElementController)e).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }

        // Effects exported with ExportEffect, by ResolutionGroupName.ExportName.
        void FindExportedEffects()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                CustomAttributeData group = assembly.GetCustomAttributesData()
                    .FirstOrDefault(a => a.AttributeType == typeof(ResolutionGroupNameAttribute));
                if (group == null)
                {
                    continue;
                }
                foreach (CustomAttributeData export in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(ExportEffectAttribute)))
                {
                    string id = group.ConstructorArguments[0].Value + "." + export.ConstructorArguments[1].Value;
                    m_effectTypes[id] = (Type)export.ConstructorArguments[0].Value;
                }
            }
        }

        void AttachEffects(VisualElement e)
        {
            foreach (RoutingEffect effect in e.Effects.OfType<RoutingEffect>().ToList())
            {
                // The id given to RoutingEffect's constructor is kept on its (internal) inner effect.
                Effect inner = (Effect)s_routingInner.GetValue(effect);
                if (m_attachedEffects.Contains(effect) || inner?.ResolveId == null
                    || !m_effectTypes.TryGetValue(inner.ResolveId, out Type type))
                {
                    continue;
                }
                // An effect is attached once and never detached. Removing it from Effects does not
                // call its OnDetached here, as Xamarin.Forms does on Android.
                m_attachedEffects.Add(effect);
                Android.Views.View control = null;
                Android.Views.ViewGroup container;
                if (!m_touchViews.TryGetValue(e, out Android.Views.View view))
                {
                    container = new Android.Views.ViewGroup();
                    control = e is Layout ? null : new Android.Views.View();
                    m_touchViews[e] = control ?? container;
                }
                else
                {
                    container = view as Android.Views.ViewGroup ?? new Android.Views.ViewGroup();
                    control = view is Android.Views.ViewGroup ? null : view;
                }
                ((PlatformEffect)Activator.CreateInstance(type)).Attach(e, control, container);
            }
        }

        void Paint(SKCanvasView canvas, Rectangle bounds)
        {
            int width = (int)Math.Round(bounds.Width);
            int height = (int)Math.Round(bounds.Height);
            if (width <= 0 || height <= 0)
            {
                return;
            }
            if (!canvas.IsSurfaceInvalid && m_canvasImages.ContainsKey(canvas)
                && canvas.CanvasSize.Width == width && canvas.CanvasSize.Height == height)
            {
                return;
            }
            SKImageInfo info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (SKSurface surface = SKSurface.Create(info))
            {
                surface.Canvas.Clear(SKColors.Transparent);
                canvas.PaintOn(surface, info);
                if (m_canvasImages.TryGetValue(canvas, out SKImage old))
                {
                    old.Dispose();
                }
                m_canvasImages[canvas] = surface.Snapshot();
            }
        }

        // Finds the view that takes a touch at (x, y): the topmost one that handles touches, as
        // Android offers a touch to the views under it from the top down.
        VisualElement FindTarget(VisualElement e, Point origin, double x, double y)
        {
            if (!e.IsVisible || !e.IsEnabled || e.InputTransparent || e.Width < 0 || e.Height < 0)
            {
                return null;
            }
            Rectangle bounds = new Rectangle(origin.X + e.X + e.TranslationX, origin.Y + e.Y + e.TranslationY, e.Width, e.Height);
            if (x < bounds.Left || y < bounds.Top || x >= bounds.Right || y >= bounds.Bottom)
            {
                return null;
            }
            // A list's rows too: a view in a row that takes touches (its button) gets them, the
            // list the others.
            foreach (VisualElement child in Children(e).Reverse())
            {
                VisualElement target = FindTarget(child, bounds.Location, x, y);
                if (target != null)
                {
                    return target;
                }
            }
            // Only these types and views with an attached effect take touches. A view whose only
            // input is a gesture recognizer, such as a TapGestureRecognizer, or a Switch, Picker
            // or Stepper gets nothing here, while on Android they respond to the touch.
            bool handles = m_touchViews.ContainsKey(e) || e is Button || e is Entry || e is ListView || e is Slider;
            return handles ? e : null;
        }

        Rectangle ScreenBounds(VisualElement e)
        {
            foreach ((VisualElement element, Rectangle bounds, int depth) in Visible())
            {
                if (element == e)
                {
                    return bounds;
                }
            }
            return e.Bounds;
        }

        // One finger going down at the first point, through the others, and up at the last.
        public void Gesture(IList<(double X, double Y)> points)
        {
            VisualElement target = null;
            Rectangle bounds = Rectangle.Zero;
            Run(() =>
            {
                target = m_page == null ? null : FindTarget(m_page, Point.Zero, points[0].X, points[0].Y);
                if (target != null)
                {
                    bounds = ScreenBounds(target);
                }
            });
            if (target == null)
            {
                return;
            }
            for (int i = 0; i < points.Count; i++)
            {
                Android.Views.MotionEventActions action = i == 0 ? Android.Views.MotionEventActions.Down
                    : i == points.Count - 1 ? Android.Views.MotionEventActions.Up
                    : Android.Views.MotionEventActions.Move;
                (double x, double y) = points[i];
                Run(() => Touch(target, bounds, action, x, y));
                Thread.Sleep(i == 0 ? 50 : 16);
            }
        }

        void Touch(VisualElement target, Rectangle bounds, Android.Views.MotionEventActions action, double x, double y)
        {
            if (m_touchViews.TryGetValue(target, out Android.Views.View view))
            {
                Android.Views.MotionEvent e = Android.Views.MotionEvent.Obtain(action, (float)(x - bounds.X), (float)(y - bounds.Y), (float)x, (float)y);
                view.DispatchTouchEvent(e);
                e.Recycle();
                return;
            }
            bool down = action == Android.Views.MotionEventActions.Down;
            bool up = action == Android.Views.MotionEventActions.Up;
            bool inside = bounds.Contains(x, y);
            switch (target)
            {
                case Button button:
                    IButtonController controller = button;
                    if (down)
                    {
                        controller.SendPressed();
                    }
                    if (up)
                    {
                        controller.SendReleased();
                        if (inside)
                        {
                            controller.SendClicked();
                        }
                    }
                    break;
                case Entry entry:
                    if (up && inside)
                    {
                        entry.Focus();
                    }
                    break;
                case Slider slider:
                    double fraction = Math.Clamp((x - bounds.X) / bounds.Width, 0, 1);
                    slider.Value = slider.Minimum + fraction * (slider.Maximum - slider.Minimum);
                    break;
                case ListView list:
                    if (up && inside)
                    {
                        int row = (int)((y - bounds.Y) / RowHeight(list));
                        TemplatedItemsList<ItemsView<Cell>, Cell> items = list.TemplatedItems;
                        if (row >= 0 && row < items.Count)
                        {
                            list.NotifyRowTapped(row, items[row]);
                        }
                    }
                    break;
            }
        }

        static string TextOf(VisualElement e)
        {
            switch (e)
            {
                case Label label:
                    return label.Text ?? "";
                case Button button:
                    return button.Text ?? "";
                case Entry entry:
                    return entry.Text ?? "";
                default:
                    PropertyInfo text = e.GetType().GetProperty("Text", BindingFlags.Instance | BindingFlags.Public);
                    return text?.PropertyType == typeof(string) ? (string)text.GetValue(e) : null;
            }
        }

        /// <summary>
        /// A picture holds only backgrounds, painted canvases and the text of labels, entries and
        /// buttons. Images, sliders, switches and web page content are not drawn, unlike on an
        /// Android screen.
        /// </summary>
        void Draw(SKCanvas canvas, VisualElement e, SKRect rect)
        {
            Color background = e.BackgroundColor;
            if (!background.IsDefault && background.A > 0 && !(e is Page))
            {
                using (SKPaint fill = new SKPaint { Color = ToSK(background) })
                {
                    canvas.DrawRect(rect, fill);
                }
            }
            if (e is SKCanvasView view && m_canvasImages.TryGetValue(view, out SKImage image))
            {
                canvas.DrawImage(image, rect);
            }
            switch (e)
            {
                case Label label:
                    DrawText(canvas, label.Text, rect, label.FontSize, label.TextColor, label.HorizontalTextAlignment, label.VerticalTextAlignment);
                    break;
                case Entry entry:
                    DrawFrame(canvas, rect);
                    DrawText(canvas, entry.Text, rect, entry.FontSize, entry.TextColor, entry.HorizontalTextAlignment, TextAlignment.Center);
                    break;
                case Button button:
                    DrawFrame(canvas, rect);
                    DrawText(canvas, button.Text, rect, button.FontSize, button.TextColor, TextAlignment.Center, TextAlignment.Center);
                    break;
            }
        }

        static void DrawFrame(SKCanvas canvas, SKRect rect)
        {
            using (SKPaint stroke = new SKPaint { Color = SKColors.Gray, Style = SKPaintStyle.Stroke, StrokeWidth = 1 })
            {
                canvas.DrawRect(rect, stroke);
            }
        }

        static void DrawText(SKCanvas canvas, string text, SKRect rect, double fontSize, Color color, TextAlignment horizontal, TextAlignment vertical)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            using (SKPaint paint = new SKPaint { Color = color.IsDefault ? SKColors.Black : ToSK(color), TextSize = (float)fontSize, IsAntialias = true })
            {
                // Lines break only at \n. Text wider than its view is neither wrapped nor clipped,
                // while an Android label wraps by default.
                string[] lines = text.Split('\n');
                float lineHeight = paint.FontSpacing;
                float top = vertical == TextAlignment.Start ? rect.Top
                    : vertical == TextAlignment.End ? rect.Bottom - lineHeight * lines.Length
                    : rect.MidY - lineHeight * lines.Length / 2;
                for (int i = 0; i < lines.Length; i++)
                {
                    float width = paint.MeasureText(lines[i]);
                    float x = horizontal == TextAlignment.Start ? rect.Left
                        : horizontal == TextAlignment.End ? rect.Right - width
                        : rect.MidX - width / 2;
                    canvas.DrawText(lines[i], x, top + lineHeight * i - paint.FontMetrics.Ascent, paint);
                }
            }
        }

        static SKColor ToSK(Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
