using Xunit;

namespace Tests
{
    public class TutorialTests
    {
        static Driver NewPlayerAtRunTutorial()
        {
            Driver d = new Driver();
            d.Type("bob");
            d.Tap("Create");
            d.Tap("Play");
            Assert.True(d.Shows("Do you want to view the Tutorial?"));
            return d;
        }

        // Marks a cell that is still covered: the hint may have uncovered it already, and a mark
        // after the last right cell would clear the solved animation before it reports.
        static void Cell(Driver d, int column, int row, string mark)
        {
            int x = 254 + 94 * (column - 1), y = 120 + 94 * (row - 1);
            if (d.Pixel(x, y).Red < 60)
            {
                return;
            }
            d.Tap(x, y);
            d.Tap(mark);
            d.Host.Wait(1200);
        }

        [Fact]
        public void EveryStepRunsByDoingWhatItAsks()
        {
            using Driver d = NewPlayerAtRunTutorial();
            d.Tap("Yes");
            Assert.Contains("\"Filled\" disabled", d.Screen());
            d.Tap("OK");
            Assert.DoesNotContain("\"Filled\" disabled", d.Screen());
            Assert.Contains("\"Empty\" disabled", d.Screen());
            d.Drag(254, 214, 630, 214);
            d.Tap("Filled");
            d.Host.Wait(1200);
            d.Drag(254, 308, 630, 308);
            d.Tap("Filled");
            d.Host.Wait(1200);
            Assert.Contains("\"Filled\" disabled", d.Screen());
            d.Drag(254, 402, 254, 496);
            d.Tap("Empty");
            d.Host.Wait(1200);
            Assert.Contains("\"Empty\" disabled", d.Screen());
            d.Tap("Hint");
            d.Host.Wait(1200);
            Cell(d, 2, 1, "Filled");
            Cell(d, 4, 1, "Filled");
            Cell(d, 2, 4, "Filled");
            Cell(d, 3, 4, "Filled");
            Cell(d, 4, 4, "Filled");
            Cell(d, 3, 5, "Filled");
            Assert.True(d.WaitFor("OK"));
            d.Tap("OK");
            Assert.True(d.WaitFor("Choose a puzzle size"));
        }

        [Fact]
        public void NoSkipsItForGoodAndOptionsRunsItAgain()
        {
            using Driver d = NewPlayerAtRunTutorial();
            d.Tap("No");
            d.Tap("5x5");
            d.Restart();
            d.Tap("Play");
            Assert.False(d.Shows("Do you want to view the Tutorial?"));
            d.Tap("Settings");
            d.Tap("Tutorial");
            Assert.True(d.Shows("OK"));
            Assert.Contains("\"Filled\" disabled", d.Screen());
        }
    }
}
