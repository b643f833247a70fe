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
            Assert.Contains("Entry", d.Screen());
            Assert.True(d.Shows("Create"));
        }

        [Fact]
        public void FirstPlayerIsCreatedCapitalisedAndMainShowsIt()
        {
            using Driver d = WithPlayer("bob");
            Assert.True(d.Shows("Bob"));
            Assert.True(d.Shows("Version 2.5"));
        }

        [Fact]
        public void EmptyNameGetsTheGamesError()
        {
            using Driver d = new Driver();
            d.Tap("Create");
            Assert.True(d.Shows("Please enter a player name."));
        }

        [Fact]
        public void ChoosePlayerCreatesSwitchesAndDeletes()
        {
            using Driver d = WithPlayer("bob");
            d.Tap("Players");
            d.Type("ann");
            Assert.Contains("\"Delete\" disabled", d.Screen());
            d.Tap("OK");
            Assert.True(d.Shows("Do you want to create a new player?"));
            d.Tap("Yes");
            Assert.True(d.Shows("Ann"));

            d.Tap("Players");
            Assert.Contains("rows=2", d.Screen());
            d.Tap("Bob", "Label");
            Assert.True(d.Shows("Bob"));
            d.Type("Ann");
            d.Tap("Delete");
            Assert.True(d.Shows("Do you want to delete Ann?"));
            d.Tap("Yes");
            Assert.Contains("rows=1", d.Screen());
        }

        // A slider's range can be moved wholly above its old one.
        [Fact]
        public void SliderRangeCanStartAboveTheOldMaximum()
        {
            GSystem.GSlider slider = new GSystem.GSlider(1, new Xamarin.Forms.Slider(), null, null);
            slider.SetRange(10, 20);
        }

        [Fact]
        public void PlayersAndTheirSettingsSurviveARestart()
        {
            using Driver d = WithPlayer("O'Neil & Co");
            d.Tap("Settings");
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
