/*
 * Drives the game through a Driver from a new player and checks the screen by exact pixel colours
 * and visible texts. Start makes the player and opens the size chooser. Cell turns a 1-based grid
 * position into a screen point, and Mark, Shows, CoveredCells and ClueInk build on it to mark
 * strokes and read pixels back. Most tests follow one path: pick 5x5, tap the painting marker at
 * (300, 200) to open its puzzle, mark cells, then compare colours and counters. Timed waits after
 * marks let animations finish before a pixel is read.
 */
using System.Linq;
using GSystem;
using Plugin.SimpleAudioPlayer;
using SkiaSharp;
using TouchTracking;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    // Play from the program's start: the painting, a puzzle, the options and the progress.
    public class PlayTests
    {
        /// <summary>
        /// These are the colours that screen checks compare against. A pixel matches only if every
        /// channel is equal, so any shade change in the game's drawing breaks the asserts that use
        /// it.
        /// </summary>
        static readonly SKColor Covered = new SKColor(110, 140, 180), Painted = new SKColor(25, 25, 35),
            Blank = new SKColor(255, 255, 255), Mistake = new SKColor(255, 0, 0), Selection = new SKColor(77, 98, 202),
            Marker = new SKColor(220, 40, 160), MarkerWithMoves = new SKColor(40, 110, 240), Garden = new SKColor(170, 210, 150),
            Harbor = new SKColor(150, 190, 225), GameOver = new SKColor(200, 30, 30), Tree = new SKColor(30, 120, 40),
            Background = new SKColor(215, 225, 205), On = new SKColor(120, 210, 120);

        // A new player's first Play, past the tutorial question: the size chooser.
        static Driver Start()
        {
            Driver d = new Driver();
            d.Type("bob");
            d.Tap("Create");
            d.Tap("Play");
            // Answering No to the tutorial question is what leaves the player on the size chooser.
            d.Tap("No");
            return d;
        }

        // The centre of a cell of the 5x5 grid, counted from 1.
        static (double X, double Y) Cell(int row, int col) => (198 + 122 * (col - 1), 134 + 122 * (row - 1));

        // A stroke over cells, marked, and the time its animation takes.
        static void Mark(Driver d, int r1, int c1, int r2, int c2, string mark = "Filled")
        {
            // The drag runs from the first cell's centre to the last. Tapping the mark's button
            // text then applies the mark, and the 1500 ms wait lets the animation end before any
            // pixel is read.
            d.Drag(Cell(r1, c1).X, Cell(r1, c1).Y, Cell(r2, c2).X, Cell(r2, c2).Y);
            d.Tap(mark);
            d.Host.Wait(1500);
        }

        /// <summary>
        /// Reads one screen pixel and fails unless it equals the colour exactly.
        /// </summary>
        static void Shows(Driver d, SKColor colour, (double X, double Y) at) => Assert.Equal(colour, d.Pixel(at.X, at.Y));

        static int CoveredCells(Driver d)
        {
            using SKBitmap shot = d.Shot();
            // Samples the centre of each of the 25 cells from one screenshot: i runs 0..24, with
            // row i / 5 + 1 and column i % 5 + 1, so i = 7 reads Cell(2, 3) = (442, 256). A cell
            // counts only when its pixel is exactly Covered, so marked, mistaken or selected cells
            // drop out.
            return Enumerable.Range(0, 25).Count(i => shot.GetPixel((int)Cell(i / 5 + 1, i % 5 + 1).X, (int)Cell(i / 5 + 1, i % 5 + 1).Y) == Covered);
        }

        // Dark pixels of the column clues above the grid.
        static int ClueInk(Driver d)
        {
            using SKBitmap shot = d.Shot();
            int ink = 0;
            // Scans rows 0..69 and columns 140..1023 and counts pixels whose red channel is below
            // 90. The total means something only when compared with another count taken the same
            // way.
            for (int y = 0; y < 70; y++)
                for (int x = 140; x < 1024; x++)
                    ink += shot.GetPixel(x, y).Red < 90 ? 1 : 0;
            return ink;
        }

        // Counts the moves a custom canvas passes on to its owner.
        class Moves : IGCustomControlAdvise
        {
            /// <summary>
            /// Goes up once per move event; the begin, end, scroll and tap callbacks do nothing.
            /// </summary>
            public int Count;
            public void Paint(GCustomControl c, int id, GDC dc, GRectF r) { }
            public void OnTouchEventBegin(GCustomControl c, int id, GTouchEvents e) { }
            public void OnTouchEventMove(GCustomControl c, int id, GTouchEvents e) => Count++;
            public void OnTouchEventEnd(GCustomControl c, int id, GTouchEvents e) { }
            public void OnStartScroll(GCustomControl c, int id) { }
            public void OnEndScroll(GCustomControl c, int id, int dx, int dy) { }
            public void OnMultiTap(GCustomControl c, int id, GPointF p, int n) { }
            public void OnLongPress(GCustomControl c, int id, GPointF p) { }
        }

        // The canvas: a second finger on a one-finger scroll passes its moves on, and an image
        // drawn from a source rectangle shows only that part.
        [Fact]
        public void CanvasPassesSecondFingerMovesAndDrawsThePartOfAnImageAsked()
        {
            using Driver d = new Driver();
            // The control and its touch effect are built and driven on the host's UI loop.
            d.Host.Loop.Invoke(() =>
            {
                Grid grid = new Grid();
                Moves moves = new Moves();
                GCustomControl ctl = new GCustomControl(1, grid, new SkiaSharp.Views.Forms.SKCanvasView(), new GRect(), moves);
                ctl.SetCanvasSize(2000, 2000);
                TouchEffect touch = grid.Effects.OfType<TouchEffect>().Single();
                // Finger 1 presses, then finger 2 presses and moves from (50, 50) to (60, 60).
                // Only that move reaches the advise, so Count ends at 1.
                touch.OnTouchAction(grid, new TouchActionEventArgs(1, TouchActionType.Pressed, new Point(10, 10), true));
                touch.OnTouchAction(grid, new TouchActionEventArgs(2, TouchActionType.Pressed, new Point(50, 50), true));
                touch.OnTouchAction(grid, new TouchActionEventArgs(2, TouchActionType.Moved, new Point(60, 60), true));
                ctl.Dispose();
                Assert.Equal(1, moves.Count);
            });

            using SKBitmap target = new SKBitmap(10, 10), image = new SKBitmap(2, 1);
            using SKCanvas canvas = new SKCanvas(target);
            // Builds a 2 by 1 image with red on the left and blue on the right.
            image.SetPixel(0, 0, SKColors.Red);
            image.SetPixel(1, 0, SKColors.Blue);
            // Source rectangle (1, 0, 1, 1) picks only the blue pixel and stretches it over the 10
            // by 10 target. So (2, 5), which would be red if the whole image were drawn, must be
            // blue.
            new GDC(canvas, null).DrawImage(new GRectF(0, 0, 10, 10), new GImage(image), 1.0, new GRect(1, 0, 1, 1));
            Assert.Equal(SKColors.Blue, target.GetPixel(2, 5));
        }

        [Fact]
        public void PlayShowsThePaintingItsMarkersOpenPuzzlesNextAndPrevMoveOnToTheCompletePage()
        {
            using Driver d = Start();
            Assert.True(d.Shows("Choose a puzzle size"));
            d.Tap("5x5");
            // The first 5x5 painting is the Garden, with its marker at (300, 200). Tapping the
            // marker opens that puzzle, with one hint allowed.
            Shows(d, Garden, (500, 350));
            Shows(d, Marker, (300, 200));
            d.Tap(300, 200);
            Assert.True(d.Shows("Hints: 0/1"));
            d.Tap("Back");
            d.Tap("Exit");
            Assert.True(d.Shows("Griddler Paintings"));
            d.Tap("Play");
            // Next and Prev flip between the Garden and the Harbor, and the marker's place changes
            // with the painting.
            d.Tap("Next");
            Shows(d, Harbor, (500, 350));
            Shows(d, Marker, (740, 200));
            d.Tap("Prev");
            Shows(d, Garden, (500, 350));
            // With the network off, the second Next goes past the Harbor and opens the Complete5x5
            // help page from the app's assets.
            d.Host.Network(false);
            d.Tap("Next");
            d.Tap("Next");
            Assert.Contains("url=file:///android_asset/Help/Complete5x5.htm?", d.Screen());
        }

        [Fact]
        public void StrokesAreMarkedMistakesCountHintClearZoomAndRestartWorkGameOverStopsAndTheLastCellPaintsThePicture()
        {
            using Driver d = Start();
            d.Tap("5x5");
            d.Tap(300, 200);
            // Fills row 2 end to end, and the stroke's last cell reads Painted.
            Mark(d, 2, 1, 2, 5);
            Shows(d, Painted, Cell(2, 5));
            Mark(d, 1, 1, 1, 1, "Empty");
            Shows(d, Blank, Cell(1, 1));
            // Filling (1, 5) is wrong for this puzzle: the cell turns red and the counter reaches
            // 1 of 3.
            Mark(d, 1, 5, 1, 5);
            Shows(d, Mistake, Cell(1, 5));
            Assert.True(d.Shows("Mistakes: 1/3"));

            // A drag with no mark leaves row 3 selected. Clear drops the selection, so the later
            // Filled tap marks nothing and (3, 3) stays Covered.
            d.Drag(Cell(3, 1).X, Cell(3, 1).Y, Cell(3, 5).X, Cell(3, 5).Y);
            Shows(d, Selection, Cell(3, 3));
            d.Tap("Clear");
            d.Tap("Filled");
            Shows(d, Covered, Cell(3, 3));

            // The first hint uses the one allowed, and the second tap leaves the counter at 1/1.
            d.Tap("Hint");
            d.Host.Wait(1500);
            d.Tap("Hint");
            Assert.True(d.Shows("Hints: 1/1"));
            Assert.Equal(16, CoveredCells(d));

            // Zooming in asks to confirm. After OK, (442, 692) no longer shows the background, and
            // zooming out shows it there again.
            d.Tap("+");
            d.Tap("OK");
            Assert.NotEqual(Background, d.Pixel(442, 692));
            d.Tap("-");
            Shows(d, Background, (442, 692));

            // Restart needs a Yes, then zeroes both counters and covers all 25 cells.
            d.Tap("Restart");
            Assert.True(d.Shows("Are you sure you want to restart this game?"));
            d.Tap("Yes");
            Assert.True(d.Shows("Hints: 0/1") && d.Shows("Mistakes: 0/3"));
            Assert.Equal(25, CoveredCells(d));

            // Filling all of row 4 gives 4 mistakes, past the limit of 3, so the game-over banner
            // shows at (382, 300).
            Mark(d, 4, 1, 4, 5);
            Assert.True(d.Shows("Mistakes: 4/3"));
            Shows(d, GameOver, (382, 300));
            // After the banner is tapped the game stays stopped: a new stroke on (5, 2) leaves it
            // Covered.
            d.Tap(382, 300);
            Shows(d, Covered, Cell(2, 2));
            Mark(d, 5, 2, 5, 2);
            Shows(d, Covered, Cell(5, 2));
            d.Tap("Restart");
            d.Tap("Yes");

            // These five strokes fill row 1 columns 2 to 4, rows 2 and 3 whole, (4, 3) and row 5
            // columns 2 to 4, which completes the puzzle.
            Mark(d, 1, 2, 1, 4);
            Mark(d, 2, 1, 2, 5);
            Mark(d, 3, 1, 3, 5);
            Mark(d, 4, 3, 4, 3);
            Mark(d, 5, 2, 5, 4);
            // The 6 s wait covers the return to the painting. The Tree colour then shows, and the
            // marker sits at (740, 200), the spot the Harbor marker used.
            d.Host.Wait(6000);
            Shows(d, Tree, (303, 200));
            Shows(d, Marker, (740, 200));
        }

        // A quick stroke whose only move lands three cells on still marks from its first cell.
        [Fact]
        public void AStrokeWithOneFarMoveMarksAllItsCells()
        {
            using Driver d = Start();
            d.Tap("5x5");
            d.Tap(300, 200);
            // The gesture is one press at Cell(2, 1), one move straight to Cell(2, 4), and a
            // release there. Both ends, the start included, must read Painted.
            d.Host.Gesture(new[] { Cell(2, 1), Cell(2, 4), Cell(2, 4) });
            d.Tap("Filled");
            d.Host.Wait(1500);
            Shows(d, Painted, Cell(2, 1));
            Shows(d, Painted, Cell(2, 4));
        }

        [Fact]
        public void EachOptionChangesTheNextPuzzleAndStaysWithThePlayer()
        {
            using Driver d = Start();
            d.Tap("5x5");
            // Settings turns Ignore mistakes on and taps the sound slider to 30.
            d.Tap("Settings");
            d.Tap("Ignore mistakes");
            d.Tap(464, 505);   // the sound slider at 30
            d.Tap("Done");
            d.Tap(300, 200);
            Mark(d, 4, 1, 4, 5);
            // With mistakes ignored, the counter has no limit and no game-over banner shows.
            Assert.True(d.Shows("Mistakes: 4"));
            Assert.NotEqual(GameOver, d.Pixel(382, 300));
            Assert.Equal(0.3, CrossSimpleAudioPlayer.Played.Last(), 3);   // the buzzer, at full level
            d.Tap("Back");

            // Each size change needs a Yes, and the hint limit follows the size: 5x5 one, 10x10
            // two, 15x15 three, 20x20 four. Only 20x20 adds a prompt that needs OK. The loop ends
            // on 10x10, which stays for the rest of the test.
            foreach ((string size, string hints) in new[] { ("20x20", "Hints: 0/4"), ("5x5", "Hints: 0/1"), ("15x15", "Hints: 0/3"), ("10x10", "Hints: 0/2") })
            {
                d.Tap("Settings");
                d.Tap(size);
                d.Tap("Done");
                d.Tap("Yes");
                d.Tap(300, 200);
                if (size == "20x20")
                    d.Tap("OK");
                Assert.True(d.Shows(hints), size);
                d.Tap("Back");
            }
            // Takes the clue ink at 10x10 with the default font and layout, as a baseline.
            d.Tap(300, 200);
            int ink = ClueInk(d);
            d.Tap("Back");

            d.Tap("Settings");
            d.Tap("Large font");
            d.Tap("Phone layout");
            d.Tap("Done");
            d.Tap(300, 200);
            // With Large font and Phone layout on, the counters still show, and the clues must
            // cover over 10% more dark pixels than the baseline.
            Assert.True(d.Shows("0/2") && d.Shows("0"));
            Assert.True(ClueInk(d) > ink * 1.1, "larger clues");

            // After a program restart, each option's switch, 25 pixels below its label, shows the
            // On colour, and the slider still holds 30.
            d.Restart();
            d.Tap("Settings");
            foreach (string option in new[] { "10x10", "Ignore mistakes", "Large font", "Phone layout" })
                Assert.Equal(On, d.Pixel(d.Find(option).X, d.Find(option).Y + 25));
            Assert.Contains("value=30", d.Screen());
        }

        [Fact]
        public void AHalfDonePuzzleKeepsItsMarksMistakesAndHintsAcrossARestartAndWhenLeft()
        {
            using Driver d = Start();
            d.Tap("5x5");
            d.Tap(300, 200);
            // Fills row 2, fills (1, 1) as a mistake and uses the hint, then restarts the program.
            Mark(d, 2, 1, 2, 5);
            Mark(d, 1, 1, 1, 1);
            d.Tap("Hint");
            d.Host.Wait(1500);
            d.Restart();
            d.Tap("Play");
            Assert.True(d.Shows("Hints: 1/1") && d.Shows("Mistakes: 1/3"));
            Shows(d, Painted, Cell(2, 3));
            Shows(d, Mistake, Cell(1, 1));
            // 17 of 25 cells stay covered, the same as before the restart.
            Assert.Equal(17, CoveredCells(d));

            // Picks the first still-covered cell of row 3. Row 3 is wholly filled in this puzzle's
            // solution, so filling any of its cells is right.
            int col = Enumerable.Range(1, 5).First(c => d.Pixel(Cell(3, c).X, Cell(3, c).Y) == Covered);
            Mark(d, 3, col, 3, col);
            d.Tap("Back");
            // Leaving a puzzle with moves made turns its marker from Marker to MarkerWithMoves.
            Shows(d, MarkerWithMoves, (300, 200));
            d.Tap(300, 200);
            Assert.True(d.Shows("Mistakes: 1/3"));
            Shows(d, Painted, Cell(3, col));
            // One cell fewer is covered than before this move.
            Assert.Equal(16, CoveredCells(d));
        }
    }
}
