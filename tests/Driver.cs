using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Runs the program on the device stand-in as a player would: taps what a screen shows by its text.
    public sealed class Driver : IDisposable
    {
        static readonly Regex s_line = new Regex("^\\s*(\\w+) (-?\\d+),(-?\\d+) (\\d+)x(\\d+)(?: \"(.*?)\")?(.*)$");

        public Device.Host Host;
        public readonly string Dir;

        public Driver(string dir = null)
        {
            Dir = dir ?? Directory.CreateTempSubdirectory().FullName;
            Start();
        }

        void Start()
        {
            // The vendor's server stand-in, which the game reaches through HTTP_PROXY.
            _ = Server.VendorServer.Shared;
            Host = new Device.Host();
            Host.Start(Dir);
        }

        public string Screen() => Host.Screen();

        // The last view on screen (the topmost) whose text is the given one ("*end": ends so).
        public (double X, double Y) Find(string text, string type = null)
        {
            var hit = Screen().Split('\n').Select(l => s_line.Match(l))
                .LastOrDefault(m => m.Success && (m.Groups[6].Value == text || text.StartsWith("*") && m.Groups[6].Value.EndsWith(text.Substring(1))) && (type == null || m.Groups[1].Value == type));
            Assert.True(hit != null, "Not on screen: " + text + "\n" + Screen());
            double n(int g) => double.Parse(hit.Groups[g].Value, CultureInfo.InvariantCulture);
            return (n(2) + n(4) / 2, n(3) + n(5) / 2);
        }

        public void Tap(string text, string type = null)
        {
            var (x, y) = Find(text, type);
            Tap(x, y);
        }

        public void Tap(double x, double y, int wait = 150)
        {
            Host.Tap(x, y);
            Host.Wait(wait);
        }

        public void Drag(double x1, double y1, double x2, double y2)
        {
            Host.Drag(x1, y1, x2, y2);
            Host.Wait(150);
        }

        // Types into the entry: taps it first, as a player does.
        public void Type(string text, int entry = 0)
        {
            var line = Screen().Split('\n').Select(l => s_line.Match(l)).Where(m => m.Success && m.Groups[1].Value == "Entry").ElementAt(entry);
            Tap(double.Parse(line.Groups[2].Value) + 10, double.Parse(line.Groups[3].Value) + 10);
            Host.Type(text);
            Host.Wait(50);
        }

        public bool Shows(string text) => Screen().Contains("\"" + text + "\"");

        // Lets the app run until the screen's text holds the fragment, for at most the given time.
        public bool WaitForText(string fragment, int milliseconds = 10000)
        {
            for (int i = 0; i < milliseconds / 50 && !Screen().Contains(fragment); i++)
            {
                Host.Wait(50);
            }
            return Screen().Contains(fragment);
        }

        // Lets the app run until the text shows, for at most ten seconds.
        public bool WaitFor(string text) => WaitForText("\"" + text + "\"");

        // A picture of the screen, to read what is drawn on the canvases.
        public SkiaSharp.SKBitmap Shot()
        {
            string path = Path.Combine(Dir, "shot.png");
            Host.Shot(path);
            return SkiaSharp.SKBitmap.Decode(path);
        }

        // The colour of a pixel on the screen, from a shot.
        public SkiaSharp.SKColor Pixel(double x, double y)
        {
            using SkiaSharp.SKBitmap shot = Shot();
            return shot.GetPixel((int)x, (int)y);
        }

        // Android stops the app: it is paused, then a new process starts it again on the same data.
        public void Restart()
        {
            Host.Pause();
            Host.Stop();
            Start();
        }

        public void Dispose()
        {
            Host.Stop();
        }
    }
}
