/*
 * Checks the puzzle model's rules without any screen by building the game's internal
 * GriddlerPuzzle through reflection. The nested Puzzle wrapper loads a board from an XML string,
 * where each row element spells its cells left to right; the results show 'o' as a filled cell and
 * 'x' as an empty one. Calls are forwarded by method name, and Filled and Empty take column then
 * row. The tests trace marking results, the mistake and hint counts, how clue runs become crossed,
 * and how the saved progress of two puzzles is read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GSystem;
using Xunit;

namespace Tests
{
    // The rules of one puzzle that painting, marking, hints and saved progress rest on.
    public class PuzzleRulesTests
    {
        // Column 0 runs like row 0: o o x o o.
        const string Board = "<row>ooxoo</row><row>oxxxx</row><row>xxoxo</row><row>oxxxx</row><row>oxxxo</row>";
        /// <summary>
        /// Row 1 has no filled cell.
        /// </summary>
        const string Small = "<row>oox</row><row>xxx</row><row>xoo</row>";

        // The game's puzzle, which is internal to it, called by name.
        sealed class Puzzle
        {
            static readonly Type s_type = typeof(Game.Game).Assembly.GetType("Game.GriddlerPuzzle");
            /// <summary>
            /// Made with the non-public constructor allowed. It holds no board until the
            /// constructor below loads one.
            /// </summary>
            readonly object m_puzzle = Activator.CreateInstance(s_type, true);

            public Puzzle(string name, string rows, int hints = 1, int mistakes = 2)
            {
                // Loads from a config built from XML with the name, both limits and the board
                // rows. The second argument is value 0 of whatever enum type that parameter has.
                MethodInfo load = s_type.GetMethod("InternalLoadPuzzle");
                load.Invoke(m_puzzle, new[] { GConfig.CreateFromString($"<puzzle><description>{name}</description><HintLimit>{hints}</HintLimit><MistakeLimit>{mistakes}</MistakeLimit><Board>{rows}</Board></puzzle>"),
                    Enum.ToObject(load.GetParameters()[1].ParameterType, 0) });
            }

            /// <summary>
            /// Picks the single public method with that name and argument count. Single throws if
            /// none or several match, so same-arity overloads can't be called this way.
            /// </summary>
            public static object Call(object on, string method, params object[] args) =>
                on.GetType().GetMethods().Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(on, args);

            public object Call(string method, params object[] args) => Call(m_puzzle, method, args);
            public int Filled(int x, int y) => (int)Call("Filled", x, y);
            public int Empty(int x, int y) => (int)Call("Empty", x, y);
            public bool Is(string rule, params object[] args) => (bool)Call(rule, args);
            public int Count(string what) => (int)Call("Get" + what + "Count");
            public int[] Clues(string line, int i) => (int[])Call("Build" + line + "ClueArray", i);
            /// <summary>
            /// Asks the info object made by CreatePuzzleInfo, not the puzzle itself, whether it is
            /// solved.
            /// </summary>
            public bool PaintingSolved => (bool)Call(Call("CreatePuzzleInfo"), "IsSolved");
            /// <summary>
            /// Reads the cell state array as a string, so two puzzles can be compared in one
            /// assert.
            /// </summary>
            public string Cells => new string((char[])s_type.GetField("m_values").GetValue(m_puzzle));
        }

        [Fact]
        public void KnownCellsTakeNoMarkAndAFilledCellMarkedEmptyIsAMistakeThatCountsAsFound()
        {
            // Small, with no mistake limit. Filled returns 1 on covered filled (0, 0) and -1 on
            // empty (0, 2). Empty returns 0 on now-known (0, 0), and 1 on covered filled (1, 0),
            // which also records a mistake and uncovers the cell as filled.
            Puzzle p = new Puzzle("T", Small, mistakes: 0);
            Assert.True(p.Is("IsUncovered", 1, 1));   // a line with nothing to fill is shown at once
            Assert.Equal(0, p.Filled(1, 1));
            Assert.Equal(1, p.Filled(0, 0));
            Assert.Equal(0, p.Empty(0, 0));
            Assert.Equal(1, p.Empty(1, 0));
            Assert.True(p.Is("IsMistakeValue", 1, 0) && p.Is("IsFilledUncovered", 1, 0));
            Assert.Equal(-1, p.Filled(0, 2));
            Assert.Equal(2, p.Count("Mistake"));
            Assert.False(p.Is("IsLost"));   // a limit of 0 never loses
            p.Filled(1, 2);
            // IsSolved waits only for (2, 2), the last filled cell, even though empty (2, 0) is
            // still covered. The painting's check needs UncoverAll.
            Assert.False(p.Is("IsSolved"));
            p.Filled(2, 2);
            Assert.True(p.Is("IsSolved"));
            Assert.False(p.PaintingSolved);   // the painting waits for every cell
            p.Call("UncoverAll");
            Assert.True(p.PaintingSolved);
        }

        [Fact]
        public void AHintTakesWhatIsLeftAndIsNotCountedWhenNothingIsCovered()
        {
            // After these marks, with row 1 shown at once, only (0, 2) is still covered.
            Puzzle p = new Puzzle("T", Small, hints: 3);
            p.Filled(0, 0);
            p.Filled(1, 0);
            p.Empty(2, 0);
            p.Filled(1, 2);
            p.Filled(2, 2);
            int[] cells = new int[4];
            // The hint returns 1 and writes the cell's column and row into the first two slots,
            // uncovering it without a mistake.
            Assert.Equal(1, p.Call("Hint", cells));
            Assert.Equal((0, 2), (cells[0], cells[1]));
            Assert.True(p.Is("IsUncovered", 0, 2) && !p.Is("IsMistakeValue", 0, 2));
            // With nothing covered, the hint returns 0 and the count stays 1.
            Assert.Equal(0, p.Call("Hint", cells));
            Assert.Equal(1, p.Count("Hint"));
        }

        [Fact]
        public void ACluesRunIsCrossedOnceItsCellsAndTheCellsAroundItAreUncovered()
        {
            // Negative clue values mark crossed runs.
            Puzzle p = new Puzzle("T", Board);
            Assert.Equal(new[] { 2, 2 }, p.Clues("Horz", 0));
            p.Filled(0, 0);
            Assert.Equal(new[] { 2, 2 }, p.Clues("Horz", 0));
            p.Filled(1, 0);
            p.Empty(2, 0);
            // In row 0 (o o x o o), the first run is crossed only once (2, 0), the empty cell
            // after it, is known.
            Assert.Equal(new[] { -2, 2 }, p.Clues("Horz", 0));
            p.Filled(3, 0);
            // The second run ends at the board edge, so its own two cells are enough to cross it.
            p.Filled(4, 0);
            Assert.Equal(new[] { -2, -2 }, p.Clues("Horz", 0));

            // In column 0, with (0, 0) already filled, filling rows 3 and 4 crosses nothing until
            // (0, 2) is known empty. Then the lower run crosses, and (0, 1) completes the upper
            // run.
            p.Filled(0, 4);
            p.Filled(0, 3);
            Assert.Equal(new[] { 2, 2 }, p.Clues("Vert", 0));
            p.Empty(0, 2);
            Assert.Equal(new[] { 2, -2 }, p.Clues("Vert", 0));
            p.Filled(0, 1);
            Assert.Equal(new[] { -2, -2 }, p.Clues("Vert", 0));

            // In row 2 (x x o x o), the run at column 4 crosses once (3, 2) is empty, while the
            // run at column 2 still has covered neighbours.
            p.Filled(4, 2);
            p.Empty(3, 2);
            Assert.Equal(new[] { 1, -1 }, p.Clues("Horz", 2));
            // In column 4 (o x o x o), row 0's run crosses with (4, 1) empty. Row 2's run still
            // waits on (4, 3), and row 4's on its own cell.
            p.Empty(4, 1);
            Assert.Equal(new[] { -1, 1, 1 }, p.Clues("Vert", 4));
        }

        [Fact]
        public void SavedStateOfEachPuzzleComesBackWithItsMarksMistakesAndHints()
        {
            // The data folder is the app folder's sibling app_data, as on the device.
            Xamarin.Essentials.FileSystem.AppDataDirectory = System.IO.Path.Combine(Directory.CreateTempSubdirectory().FullName, "files");
            // Tree has one mistake, since (1, 1) is empty in Board, and one hint.
            Puzzle tree = new Puzzle("Tree", Board);
            tree.Filled(0, 0);
            tree.Filled(1, 1);
            tree.Call("Hint", new object[] { null });
            tree.Call("SaveCurrentState", "SIG", "set", 2, null);
            // Sun's one mistake is Empty on filled (0, 0).
            Puzzle sun = new Puzzle("Sun", Board);
            sun.Empty(0, 0);
            sun.Call("SaveCurrentState", "SIG", "set", 2, null);
            // Tree is saved again after one more correct fill. Loading must return this later
            // state, and Sun's save in between must not overwrite it.
            tree.Filled(4, 4);
            tree.Call("SaveCurrentState", "SIG", "set", 2, null);

            foreach ((string name, Puzzle saved, int mistakes, int hints) in new[] { ("Tree", tree, 1, 1), ("Sun", sun, 1, 0) })
            {
                // A fresh puzzle of the same name is read back with the same signature and set.
                Puzzle back = new Puzzle(name, Board);
                back.Call("LoadCurrentState", "SIG", "set", null);
                Assert.Equal(saved.Cells, back.Cells);
                Assert.Equal((mistakes, hints), (back.Count("Mistake"), back.Count("Hint")));
            }
        }
    }
}
