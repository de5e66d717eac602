/*
 * Plays the first level from Program.InitLevels through Level.Move and checks each result, along
 * with the man and box positions it leaves. The constructor loads the level by reflection, and the
 * helpers call Move, read private fields and map arrow letters to ConsoleKey values. Right raises
 * x and down raises y, as the traces below show.
 */
using System;
using System.Drawing;
using System.Reflection;
using Xunit;

namespace TextGame.Tests
{
    /// <summary>
    /// Plays the program's own level through Level.Move, reached by reflection because the game's
    /// classes are private and nested in Program.
    /// </summary>
    public class LevelTests
    {
        // The winning sequence as the letters of the terminal's arrow sequences: A up, B down,
        // C right, D left.
        public const string WinningKeys = "CAADA" + "CCCCCCCC" + "DDDDDDDD" + "BBB" + "CCCCC" + "ADDDBDAADA" + "CCC";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts on a fresh level.
        /// </summary>
        private readonly object m_level;

        public LevelTests()
        {
            Type program = Assembly.Load("TextGame").GetType("TextGame.Program");
            MethodInfo initLevels = program.GetMethod("InitLevels", BindingFlags.NonPublic | BindingFlags.Static);
            m_level = ((Array)initLevels.Invoke(null, null)).GetValue(0);
        }

        private static ConsoleKey Arrow(char letter)
        {
            // Follows the ConsoleKey order LeftArrow, UpArrow, RightArrow, DownArrow: 'C' has
            // index 2, giving RightArrow.
            return ConsoleKey.LeftArrow + "DACB".IndexOf(letter);
        }

        private string Move(ConsoleKey key)
        {
            // Move's result is compared by its name: BadMove, GoodMove or WinMove.
            return m_level.GetType().GetMethod("Move").Invoke(m_level, new object[] { key }).ToString();
        }

        private object Field(string name)
        {
            return m_level.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_level);
        }

        private Point Man => (Point)Field("m_ManCoords");

        /// <summary>
        /// Clone gives a separate array, so a saved snapshot keeps its positions if the level later
        /// changes its own.
        /// </summary>
        private Point[] Boxes => (Point[])((Point[])Field("m_BoxCoords")).Clone();

        [Fact]
        public void WallsStopTheManAndOtherKeysMoveNothing()
        {
            Point[] boxes = Boxes;

            Assert.Equal("BadMove", Move(ConsoleKey.LeftArrow));
            Assert.Equal(new Point(1, 4), Man);

            Assert.Equal("GoodMove", Move(ConsoleKey.RightArrow));
            Assert.Equal(new Point(2, 4), Man);

            // Keys other than arrows count as good moves yet leave the man and boxes in place.
            Assert.Equal("GoodMove", Move(ConsoleKey.Spacebar));
            Assert.Equal(new Point(2, 4), Man);
            Assert.Equal(boxes, Boxes);
        }

        [Fact]
        public void BoxesMoveOneSquareUnlessAWallOrABoxIsBehind()
        {
            // Up from (1,4) to (1,3), then right to (2,3), pushes the box ahead onto (3,3).
            Move(ConsoleKey.UpArrow);
            Assert.Equal("GoodMove", Move(ConsoleKey.RightArrow));
            Assert.Equal(new[] { new Point(3, 3), new Point(5, 3) }, Boxes);
            Assert.Equal(new Point(2, 3), Man);

            Move(ConsoleKey.RightArrow);
            Point[] boxes = Boxes;
            // The box now at (4,3) has the box at (5,3) behind it, so neither moves.
            Assert.Equal("BadMove", Move(ConsoleKey.RightArrow));
            Assert.Equal(new Point(3, 3), Man);
            Assert.Equal(boxes, Boxes);

            Move(ConsoleKey.DownArrow);
            Move(ConsoleKey.RightArrow);
            Move(ConsoleKey.RightArrow);
            // The man at (5,4) would push the box at (5,3) into a wall.
            Assert.Equal("BadMove", Move(ConsoleKey.UpArrow));
            Assert.Equal(new Point(5, 4), Man);
            Assert.Equal(boxes, Boxes);
        }

        [Fact]
        public void OnlyTheLastPushOfTheWinningSequenceWins()
        {
            for (int i = 0; i < WinningKeys.Length - 1; i++)
            {
                Assert.Equal("GoodMove", Move(Arrow(WinningKeys[i])));
            }

            Assert.Equal("WinMove", Move(Arrow(WinningKeys[WinningKeys.Length - 1])));
        }
    }
}
