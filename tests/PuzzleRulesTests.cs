using System.IO;
using Game;
using GSystem;
using Xunit;

namespace Tests
{
    // The rules of one puzzle that painting, marking, hints and saved progress rest on.
    public class PuzzleRulesTests
    {
        // Column 0 runs like row 0: o o x o o.
        const string Board = "<row>ooxoo</row><row>oxxxx</row><row>xxoxo</row><row>oxxxx</row><row>oxxxo</row>";

        static GriddlerPuzzle Load(string name, string rows, int hints = 1, int mistakes = 2)
        {
            GriddlerPuzzle p = new GriddlerPuzzle();
            p.InternalLoadPuzzle(GConfig.CreateFromString($"<puzzle><description>{name}</description><HintLimit>{hints}</HintLimit><MistakeLimit>{mistakes}</MistakeLimit><Board>{rows}</Board></puzzle>"));
            return p;
        }

        [Fact]
        public void KnownCellsTakeNoMarkAndAFilledCellMarkedEmptyIsAMistakeThatCountsAsFound()
        {
            GriddlerPuzzle p = Load("T", "<row>oox</row><row>xxx</row><row>xoo</row>", mistakes: 0);
            Assert.True(p.IsUncovered(1, 1));   // a line with nothing to fill is shown at once
            Assert.Equal(0, p.Filled(1, 1));
            Assert.Equal(1, p.Filled(0, 0));
            Assert.Equal(0, p.Empty(0, 0));
            Assert.Equal(1, p.Empty(1, 0));
            Assert.True(p.IsMistakeValue(1, 0) && p.IsFilledUncovered(1, 0));
            Assert.Equal(-1, p.Filled(0, 2));
            Assert.Equal(2, p.GetMistakeCount());
            Assert.False(p.IsLost());   // a limit of 0 never loses
            p.Filled(1, 2);
            Assert.False(p.IsSolved());
            p.Filled(2, 2);
            Assert.True(p.IsSolved());
            Assert.False(p.CreatePuzzleInfo().IsSolved());   // the painting waits for every cell
            p.UncoverAll();
            Assert.True(p.CreatePuzzleInfo().IsSolved());
        }

        [Fact]
        public void AHintTakesWhatIsLeftAndIsNotCountedWhenNothingIsCovered()
        {
            GriddlerPuzzle p = Load("T", "<row>oox</row><row>xxx</row><row>xoo</row>", hints: 3);
            p.Filled(0, 0);
            p.Filled(1, 0);
            p.Empty(2, 0);
            p.Filled(1, 2);
            p.Filled(2, 2);
            int[] cells = new int[4];
            Assert.Equal(1, p.Hint(cells));
            Assert.Equal((0, 2), (cells[0], cells[1]));
            Assert.True(p.IsUncovered(0, 2) && !p.IsMistakeValue(0, 2));
            Assert.Equal(0, p.Hint(cells));
            Assert.Equal(1, p.GetHintCount());
        }

        [Fact]
        public void ACluesRunIsCrossedOnceItsCellsAndTheCellsAroundItAreUncovered()
        {
            GriddlerPuzzle p = Load("T", Board);
            Assert.Equal(new[] { 2, 2 }, p.BuildHorzClueArray(0));
            p.Filled(0, 0);
            Assert.Equal(new[] { 2, 2 }, p.BuildHorzClueArray(0));
            p.Filled(1, 0);
            p.Empty(2, 0);
            Assert.Equal(new[] { -2, 2 }, p.BuildHorzClueArray(0));
            p.Filled(3, 0);
            p.Filled(4, 0);
            Assert.Equal(new[] { -2, -2 }, p.BuildHorzClueArray(0));

            p.Filled(0, 4);
            p.Filled(0, 3);
            Assert.Equal(new[] { 2, 2 }, p.BuildVertClueArray(0));
            p.Empty(0, 2);
            Assert.Equal(new[] { 2, -2 }, p.BuildVertClueArray(0));
            p.Filled(0, 1);
            Assert.Equal(new[] { -2, -2 }, p.BuildVertClueArray(0));

            p.Filled(4, 2);
            p.Empty(3, 2);
            Assert.Equal(new[] { 1, -1 }, p.BuildHorzClueArray(2));
            p.Empty(4, 1);
            Assert.Equal(new[] { -1, 1, 1 }, p.BuildVertClueArray(4));
        }

        [Fact]
        public void SavedStateOfEachPuzzleComesBackWithItsMarksMistakesAndHints()
        {
            // The data folder is the app folder's sibling app_data, as on the device.
            Xamarin.Essentials.FileSystem.AppDataDirectory = System.IO.Path.Combine(Directory.CreateTempSubdirectory().FullName, "files");
            GriddlerPuzzle tree = Load("Tree", Board);
            tree.Filled(0, 0);
            tree.Filled(1, 1);
            tree.Hint(null);
            tree.SaveCurrentState("SIG", "set", 2, null);
            GriddlerPuzzle sun = Load("Sun", Board);
            sun.Empty(0, 0);
            sun.SaveCurrentState("SIG", "set", 2, null);
            tree.Filled(4, 4);
            tree.SaveCurrentState("SIG", "set", 2, null);

            GriddlerPuzzle back = Load("Tree", Board);
            back.LoadCurrentState("SIG", "set", null);
            Assert.Equal(new string(tree.m_values), new string(back.m_values));
            Assert.Equal((1, 1), (back.GetMistakeCount(), back.GetHintCount()));
            back = Load("Sun", Board);
            back.LoadCurrentState("SIG", "set", null);
            Assert.Equal(new string(sun.m_values), new string(back.m_values));
            Assert.Equal((1, 0), (back.GetMistakeCount(), back.GetHintCount()));
        }
    }
}
