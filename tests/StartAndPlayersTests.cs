/*
 * Covers the first start, player creation, choosing and deleting players, and settings kept across
 * a program restart, each through the Driver. One test builds engine views directly on the UI
 * loop. WithPlayer types a name and taps Create, which leaves the main screen.
 */
using GSystem;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class StartAndPlayersTests
    {
        static Driver WithPlayer(string name)
        {
            Driver d = new Driver();
            d.Type(name);
            d.Tap("Create");
            return d;
        }

        [Fact]
        public void FirstStartShowsCreateFirstPlayer()
        {
            using Driver d = new Driver();
            Assert.Contains("Type your name to create a player", d.Screen());
            // The screen dump names the control kinds, so a text Entry must be present.
            Assert.Contains("Entry", d.Screen());
            Assert.True(d.Shows("Create"));
        }

        [Fact]
        public void FirstPlayerIsCreatedCapitalisedAndMainShowsIt()
        {
            using Driver d = WithPlayer("bob");
            // The name typed in lowercase shows capitalised.
            Assert.True(d.Shows("Bob"));
            Assert.True(d.Shows("Version 2.5"));
        }

        [Fact]
        public void EmptyNameGetsTheGamesError()
        {
            using Driver d = new Driver();
            var (x, y) = d.Find("Create");
            d.Drag(x, y, x, y + 150); // slid off the button before lifting: no click
            Assert.False(d.Shows("Please enter a player name."));
            // A real tap with no name typed shows the game's error.
            d.Tap("Create");
            Assert.True(d.Shows("Please enter a player name."));
        }

        // The engine's views: a button's new text is drawn, a cell window is a cell, a label
        // without an image takes none, a new style keeps the button's element style and a
        // slider's range can move above its old one.
        [Fact]
        public void EngineViewsKeepTheirParts()
        {
            using Driver d = new Driver();
            d.Host.Loop.Invoke(() =>
            {
                GImageButton button = new GImageButton();
                // The button draws through its first child, a canvas view. It is painted once
                // first, so the later text change is what marks its surface invalid.
                SKCanvasView view = (SKCanvasView)button.Children[0];
                SKImageInfo info = new SKImageInfo(300, 70);
                using (SKSurface surface = SKSurface.Create(info))
                    view.PaintOn(surface, info);
                button.Text = "Go";
                Assert.True(view.IsSurfaceInvalid);

                Assert.NotNull(GWindow.CreateWindow(GWindowType.TableCell, "PlayerItem").m_cell);
                // The label gets no image, and setting its background image from a file returns
                // NoObject.
                Assert.Equal(GResult.NoObject, new GLabel(1, new Label(), null, new GRect(), null).SetBgImageFromFile("button.png"));

                GApplication.m_pApplication.GetStyle(GWindowType.TopLevel, out GStyle style);
                GButton styled = new GButton(1, button, new GRect(), null, null);
                // Sets style "sort" and then a null style. The null must keep the sort image,
                // which is 144 wide.
                styled.SetStyle(style, "sort");
                styled.SetStyle(style, null);
                Assert.Equal(144, button.Source.Width); // the sort image, not the default 300 wide

                new GSlider(1, new Slider(), null, null).SetRange(10, 20); // wholly above the old 0..1
            });
        }

        [Fact]
        public void ChoosePlayerCreatesSwitchesAndDeletes()
        {
            using Driver d = WithPlayer("bob");
            d.Tap("Players");
            d.Type("ann");
            // While the typed name is new, Delete shows disabled, and OK offers to create the
            // player.
            Assert.Contains("\"Delete\" disabled", d.Screen());
            d.Tap("OK");
            Assert.True(d.Shows("Do you want to create a new player?"));
            d.Tap("Yes");
            Assert.True(d.Shows("Ann"));

            d.Tap("Players");
            // The screen dump's row count shows two players.
            Assert.Contains("rows=2", d.Screen());
            d.Tap("Bob", "Label");
            Assert.True(d.Shows("Bob"));
            // Typing an existing name makes Delete ask for confirmation, after which one row is
            // left.
            d.Type("Ann");
            d.Tap("Delete");
            Assert.True(d.Shows("Do you want to delete Ann?"));
            d.Tap("Yes");
            Assert.Contains("rows=1", d.Screen());
        }

        [Fact]
        public void PlayersAndTheirSettingsSurviveARestart()
        {
            using Driver d = WithPlayer("O'Neil & Co");
            d.Tap("Settings");
            // Tapping this point sets the sound slider to 30, as the screen dump then shows.
            d.Tap(464, 505);
            Assert.Contains("value=30", d.Screen());
            d.Tap("Done");
            d.Restart();
            Assert.True(d.Shows("O'Neil & Co"));
            d.Tap("Settings");
            Assert.Contains("value=30", d.Screen());
        }
    }
}
