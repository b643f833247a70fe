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
            // Two of column 1's three empty cells keep the step; the third moves it on.
            d.Drag(254, 402, 254, 496);
            d.Tap("Empty");
            d.Host.Wait(1200);
            Assert.DoesNotContain("\"Empty\" disabled", d.Screen());
            d.Tap(254, 120);
            d.Tap("Empty");
            d.Host.Wait(1200);
            Assert.Contains("\"Empty\" disabled", d.Screen());
            d.Tap("Hint");
            d.Host.Wait(1200);
            // The cells still to fill, selected together and marked once: a mark after the last right
            // cell would clear the solved animation before it reports, and the hint may have
            // uncovered some of them already.
            foreach ((int column, int row) in new[] { (2, 1), (4, 1), (2, 4), (3, 4), (4, 4), (3, 5) })
            {
                d.Tap(254 + 94 * (column - 1), 120 + 94 * (row - 1));
            }
            d.Tap("Filled");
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
