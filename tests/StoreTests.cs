/*
 * Runs the store screens end to end through the Driver against the server in VendorServer.Shared
 * and billing classes whose static state the tests set, such as owned products, server delay and
 * network. Player resets that shared state before making a player, since it outlives a failed
 * test. Playing builds on Player to get a free product and open it at 5x5. Until polls the screen
 * for text for up to 5 s. The jigsaw tests read the saved piece order from state files, and the
 * Amazon test calls GInAppProducts directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using com.amazon.device.iap.cpt;
using GSystem;
using Plugin.InAppBilling;
using Server;
using Xunit;

namespace Tests
{
    // My Games, the sets it brings, registration and help, each from the program's start, against
    // the server and store stand-ins.
    public class StoreTests
    {
        /// <summary>
        /// One server is shared by every test, which is why Player clears its requests and delay.
        /// </summary>
        static VendorServer Web => VendorServer.Shared;

        static void Taps(Driver d, params string[] texts)
        {
            foreach (string text in texts)
                d.Tap(text);
        }

        static void Until(Driver d, string text)
        {
            // The failure message carries the whole screen dump.
            Assert.True(d.WaitForText(text, 5000), "Not on screen: " + text + "\n" + d.Screen());
        }

        // Also undoes what a failed test may have left: a paid store, a slow server, no network.
        static Driver Player()
        {
            Web.ClearRequests();
            Web.SlowMs = 0;
            InAppBillingImplementation.Owned.Clear();
            Plugin.Connectivity.CrossConnectivity.Current.IsConnected = true;
            Driver d = new Driver();
            d.Type("bob");
            d.Tap("Create");
            return d;
        }

        // A player gets a free product from All Games and plays it at 5x5.
        static Driver Playing(string name, string productId)
        {
            Driver d = Player();
            Taps(d, "My Games", "All Games");
            Until(d, name + " - FREE");
            d.Tap(name + " - FREE");
            // The host follows the product page's inapp link, which starts the free purchase.
            d.Host.Link("?inapp=" + productId);
            Until(d, name + " - Play Now!");
            Taps(d, name + " - Play Now!", "Play", "No", "5x5");
            return d;
        }

        [Fact]
        public void MyGames()
        {
            using Driver d = Player();
            d.Tap("My Games");
            // The bundled set is listed as now playing from the start.
            Assert.Contains("Zoo - Now Playing...\"", d.Screen());
            d.Tap("All Games");
            Until(d, "Art - Orchard - $1.99");
            d.Tap("Sort");
            // After Sort, the first row's second column starts with the Orchard product.
            Assert.Contains("row 0: \"\" \"Art - Orchard", d.Screen());
            d.Tap("Art - Orchard - $1.99");
            Assert.Contains("/iap/products/art_orchard.htm?price=$1.99&sale=no", d.Screen());
            // Buying the priced product while the store owns nothing gives purchase error 6.
            d.Host.Link("?inapp=art_orchard");
            Until(d, "Purchase error (6), contact support@vendor.example");
            d.Tap("OK");
            // Marking the store id owned and refreshing offers the product for download. The owned
            // list is cleared again for the later steps.
            InAppBillingImplementation.Owned.Add("com.example.priced");
            d.Tap("Refresh");
            Until(d, "Art - Orchard - Download");
            InAppBillingImplementation.Owned.Clear();

            Taps(d, "All Games", "Jigsaw - Lighthouse Coast - FREE");
            // A 300 ms server delay keeps the download in progress long enough to read its size,
            // and is undone at once.
            Web.SlowMs = 300;
            d.Host.Link("?inapp=jigsaw_lighthouse");
            Until(d, "\"Downloading: 3 KB\"");
            Web.SlowMs = 0;
            Until(d, "Jigsaw - Lighthouse Coast - Play Now!");
            // Installed content lands under app_data/InAppProducts/<id>.data.
            string data = Path.Combine(d.Dir, "app_data/InAppProducts/jigsaw_lighthouse.data");
            Assert.True(File.Exists(data + "/Puzzles/Windmill/Windmill_20.xml"));
            Taps(d, "Jigsaw - Lighthouse Coast - Play Now!", "My Games");
            Assert.True(d.Shows("Jigsaw - Lighthouse Coast - Now Playing..."));
            // Playing the product reports its purchase to the server.
            Assert.True(Web.WaitForRequest("command=updatePurchase&market=google&productId=jigsaw_lighthouse", TimeSpan.FromSeconds(5)));
            Taps(d, "*Zoo - Play Now!", "My Games");
            Assert.Contains("Zoo - Now Playing...\"", d.Screen());
            Taps(d, "Delete", "Delete");
            // The Delete taps remove the product's folder and offer it for download again.
            Assert.True(d.Shows("Jigsaw - Lighthouse Coast - Download") && !Directory.Exists(data));

            // A product for a newer version, and the two link rows.
            Taps(d, "All Games", "Art - Meadow - FREE");
            Assert.True(d.Shows("Update Required"));
            d.Tap("OK");
            // Console output is captured while the other-version row is tapped, to read the URI it
            // opens. The writer is restored before the assert.
            TextWriter console = Console.Out;
            using StringWriter opened = new StringWriter();
            Console.SetOut(opened);
            d.Tap("The Other Version");
            Console.SetOut(console);
            Assert.StartsWith("OpenUri: https://play.google.com/store/apps/details?id=", opened.ToString());
            d.Tap("More Games");
            Until(d, "title=\"More Games\"");
        }

        [Fact]
        public void Jigsaw()
        {
            using Driver d = Playing("Jigsaw - Lighthouse Coast", "jigsaw_lighthouse");
            Assert.Contains("SolveJigsaw.htm", d.Screen());
            d.Tap("Close");
            // Lighthouse 5x5: 4 pieces on 2x2 cells; piece i stands in cell pos[i].
            string state = Directory.GetFiles(Path.Combine(d.Dir, "app_data/InAppProducts/jigsaw_lighthouse.data"), "*_61e84e58-*").Single();
            // The digits after ">4," are the piece positions.
            int[] pos = Regex.Match(File.ReadAllText(state), ">4,(.*)<").Groups[1].Value.Split(',').Select(int.Parse).ToArray();
            // The saved order starts shuffled.
            Assert.NotEqual(new[] { 0, 1, 2, 3 }, pos);
            (int X, int Y) cell(int i) => (357 + 309 * (i % 2), 267 + 232 * (i / 2));
            // A tap on a piece shows the Filled button, and after Back no web view is open.
            d.Tap(cell(0).X, cell(0).Y);
            Assert.True(d.Shows("Filled"));
            d.Tap("Back");
            Assert.DoesNotContain("WebView", d.Screen());
            // Saves the pixel before the pieces move, to show later that the picture changed.
            var board = d.Pixel(190, 135);
            // Puts piece s in cell s for s = 0..3. The piece in cell s is swapped with piece s by
            // dragging cell s to cell pos[s], then pos is updated; cell(3) = (666, 499). From {1,
            // 0, 3, 2}, s = 0 drags cell 0 to cell 1, giving {0, 1, 3, 2}, and s = 2 drags cell 2
            // to cell 3, giving {0, 1, 2, 3}.
            for (int s = 0; s < 4; s++)
            {
                int here = Array.IndexOf(pos, s);
                if (here != s)
                {
                    d.Drag(cell(s).X, cell(s).Y, cell(pos[s]).X, cell(pos[s]).Y);
                    (pos[here], pos[s]) = (pos[s], s);
                }
            }
            Assert.NotEqual(board, d.Pixel(190, 135));
            d.Host.Pause();
            // After Pause, the state file holds the solved order.
            Assert.Contains(">4,0,1,2,3<", File.ReadAllText(state));
        }

        // A set file that fails to open leaves the last set's saved jigsaw order as it was.
        [Fact]
        public void ASetThatFailsToOpenKeepsTheLastSetsJigsawOrder()
        {
            // A fresh data folder gets one copy of the Lighthouse 5 set.
            Xamarin.Essentials.FileSystem.AppDataDirectory = Path.Combine(Directory.CreateTempSubdirectory().FullName, "files");
            GSystem.GSystem.GetAbsolutePath("%data%/Lighthouse_5.xml", out string file, true);
            File.Copy(Path.Combine(Web.CatalogDir, "jigsaw_lighthouse/Puzzles/Lighthouse/Lighthouse_5.xml"), file);
            object set = Activator.CreateInstance(typeof(Game.Game).Assembly.GetType("Game.GriddlerCardSet"), true);
            // Jigsaw mode is a static switch, set only around the two loads.
            Game.Game.m_jigsaw = true;
            // Missing_5.xml is never written, so its load is the one that fails.
            foreach (string name in new[] { "Lighthouse_5.xml", "Missing_5.xml" })
                set.GetType().GetMethod("Load").Invoke(set, new object[] { "%data%/" + name, "SIG", null });
            Game.Game.m_jigsaw = false;
            // The one saved state file still holds the first set's 4-piece order.
            Assert.Contains(">4,", File.ReadAllText(Directory.GetFiles(Path.GetDirectoryName(file), "SIG_*").Single()));
        }

        // The Harbour pin: plain red, yellow or green.
        static string Pin(Driver d)
        {
            var c = d.Pixel(311, 392);
            // Green below 100 reads red; otherwise red above 150 reads yellow; else green.
            return c.Green < 100 ? "red" : c.Red > 150 ? "yellow" : "green";
        }

        // The solved puzzle goes back to its painting, which then settles.
        static void Solve(Driver d)
        {
            d.Tap("Filled");
            // Waits until the Next button appears, then 2.6 s for the painting to settle.
            Until(d, "\"Next\"");
            d.Host.Wait(2600);
        }

        [Fact]
        public void MapAndTravel()
        {
            using Driver d = Playing("Travel - Island Tour", "travel_islands");
            Assert.Equal("red", Pin(d));
            // Tapping the pin opens the map, where (740, 460) and (280, 260) show the same frame
            // colour before any solve.
            d.Tap(311, 392);
            var frame = d.Pixel(740, 460);
            Assert.Equal(frame, d.Pixel(280, 260));
            d.Tap(740, 460);
            // Pier, a plus sign; cell (r, c) at 198 + 122c, 158 + 122r.
            d.Drag(442, 158, 442, 646);
            d.Drag(320, 280, 564, 280);
            d.Drag(198, 402, 686, 402);
            d.Drag(320, 524, 564, 524);
            Solve(d);
            // A solved puzzle's frame changes colour.
            Assert.NotEqual(frame, d.Pixel(740, 460));
            d.Tap(740, 460);
            Until(d, "To enjoy the full scene of your completed puzzle, tap the puzzle anywhere.");
            // After Don't Show Again, a tap on the solved picture shows no marking buttons, and
            // reopening it shows no Puzzle Solved message.
            d.Tap("Don't Show Again");
            d.Tap(442, 400);
            Assert.False(d.Shows("Filled"));
            d.Tap("Back");
            d.Tap(740, 460);
            Assert.False(d.Shows("Puzzle Solved"));
            Taps(d, "Back", "Exit");
            // With one puzzle solved, the pin turns yellow.
            Assert.Equal("yellow", Pin(d));
            d.Tap(311, 392);
            d.Tap(280, 260);
            // Taps each cell whose index i = 5r + c is even, 13 in all; i = 6 is (320, 280).
            for (int i = 0; i < 25; i += 2)
                d.Tap(198 + 122 * (i % 5), 158 + 122 * (i / 5));
            Solve(d);
            Taps(d, "Prev", "Play");
            // After the second solve, the pin is green.
            Assert.Equal("green", Pin(d));
            // The set goes up to 25x25; choosing it on the tablet layout offers the phone layout.
            Taps(d, "Settings", "25x25");
            Assert.True(d.Shows("Tip"));
            // Yes takes the phone layout, Done closes settings, and the last Yes confirms the size
            // change.
            Taps(d, "Yes", "Done", "Yes");
            d.Tap(311, 392);
            d.Tap(280, 260);
            // The 25x25 puzzle allows five hints.
            Assert.True(d.Shows("Fill") && d.Shows("0/5"));
        }

        [Fact]
        public void Register()
        {
            using Driver d = Player();
            d.Tap("Register");
            // An address with nothing after the @ is refused with a message.
            d.Type("bob@");
            d.Tap("Register", "GImageButton");
            Assert.True(d.Shows("Please enter a valid email address"));
            d.Tap("OK");
            d.Type("bob@example.com");
            d.Tap("Register", "GImageButton");
            // The server must receive the register command carrying the address.
            Assert.True(Web.WaitForRequest("/appCmd.aspx?command=register&email=bob@example.com&id=", TimeSpan.FromSeconds(5)));
            Until(d, "Thank you for registering");
        }

        [Fact]
        public void Help()
        {
            using Driver d = Player();
            string page = "/Help.htm?gametype=art&version=combo&platform=google title=\"How to Play\"";
            d.Tap("Help");
            // Online, help loads from the server with game type, version and platform in the
            // query.
            Until(d, page);
            Assert.Matches("url=http://vendor-site\\.example/apps/\\w+" + Regex.Escape(page), d.Screen());
            d.Tap("Close");
            // Offline, the same page comes from the bundled assets.
            d.Host.Network(false);
            d.Tap("Help");
            Until(d, "url=file:///android_asset/Help" + page);
            d.Host.Link("Help.htm?command=options");
            Until(d, "\"Puzzle size\"");
            Taps(d, "Done", "Help");
            // The apps command needs the network, so it reports no connection and leaves the All
            // Games list showing.
            d.Host.Link("Help.htm?command=apps");
            Until(d, "You are not connected to the internet");
            Assert.True(d.Shows("All Games"));
            // Turns the network back on for later tests.
            d.Host.Network(true);
        }

        class Advise : IGInAppProductsAdvise
        {
            /// <summary>
            /// Holds the result of the last purchase. The other callbacks ignore their input, and
            /// progress returns false.
            /// </summary>
            public GInAppErrors Result;
            public void ProductDownloadComplete(GInAppProducts p, GInAppProduct product, GResult result) { }
            public bool ProductDownloadProgress(GInAppProducts p, GInAppProduct product, int at, int size, bool install) => false;
            public void UpdateProductsComplete(GInAppProducts p) { }
            public void PurchaseComplete(GInAppProduct product, GInAppErrors result) => Result = result;
        }

        // Nothing on a screen reaches the Amazon part (the market is google): the test calls it.
        [Fact]
        public async Task Amazon()
        {
            Advise advise = new Advise();
            GInAppProducts amazon = new GInAppProducts();
            DateTime start = DateTime.UtcNow;
            // The update must finish within 10 s and list 7 products.
            Assert.True(await amazon.UpdateProducts(advise));
            Assert.True(DateTime.UtcNow - start < TimeSpan.FromSeconds(10) && amazon.Products.Count == 7);
            // An unpaid priced product fails with GeneralError and an unknown id with
            // InvalidProduct. With PayPurchases set, the same priced product succeeds, and the
            // flag is turned off again afterwards.
            await amazon.Purchase(false, "com.example.priced", advise);
            Assert.Equal(GInAppErrors.GeneralError, advise.Result);
            await amazon.Purchase(false, "purple_orange_pack", advise);
            Assert.Equal(GInAppErrors.InvalidProduct, advise.Result);
            AmazonIapV2Impl.PayPurchases = true;
            await amazon.Purchase(false, "com.example.priced", advise);
            AmazonIapV2Impl.PayPurchases = false;
            Assert.Equal(GInAppErrors.None, advise.Result);
        }
    }
}
