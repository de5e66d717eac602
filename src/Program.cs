/*
 * Runs a console box-pushing puzzle. InitLevels builds the map rows, target cells, box cells and
 * player cell and hands them to a Level, and ControlLoop then reads one key at a time and passes
 * it to Level.Move. Move turns an arrow key into a neighbouring cell and checks the map character
 * there. If a box is in the way it pushes the box, then updates the count of boxes resting on
 * targets and reports whether the move failed, succeeded or won. RedrawLevel repaints by clearing
 * the console, printing the map rows and then writing targets, the player and boxes at their
 * cursor positions, so the map strings never hold boxes or the player.
 */
using System;
using System.Linq;

using System.Drawing;



namespace TextGame
{
    class Program
    {
        private abstract class AbstractLevel
        {
            /// <summary>
            /// Base behaviour rejects every key; Level overrides it.
            /// </summary>
            public virtual MoveResult Move(ConsoleKey key)
            {
                return MoveResult.BadMove;
            }
        }

        private enum Pers
        {
            Man,
            Box
        }

        private enum MoveResult
        {
            GoodMove,
            BadMove,
            WinMove,
            BoxMove
        }

        /// <summary>
        /// Уровни, и всё с ним связанное
        /// </summary>
        private class Level : AbstractLevel
        {
            #region fields
            private const char charMan = '☺';
            private const char charBox = '■';
            private const char charTarget = '◦';

            /// <summary>
            /// Map rows indexed as m_level[y][x]: Y is the row and X the column, matching console
            /// cursor coordinates.
            /// </summary>
            private string[] m_level;
            private Point[] m_targetPoints;


            /// <summary>
            /// Box positions, changed in place when a box is pushed; arrays are references, so the
            /// array passed to the constructor changes too.
            /// </summary>
            private Point[] m_BoxCoords;

            private Point m_ManCoords;
            /// <summary>
            /// Number of boxes currently on targets; it starts at zero, so a level is expected to
            /// begin with no box on a target.
            /// </summary>
            private int m_TargetPointsDone;
            #endregion

            #region methods
            public Level(string[] newLevel, Point[] targetPoints, Point manCoords, Point[] boxCoords)
            {
                m_level = newLevel;
                m_targetPoints = targetPoints;

                m_ManCoords = manCoords;
                m_BoxCoords = boxCoords;
            }

            private Point MakeNewPoint(Point oldPoint, ConsoleKey key)
            {
                // Point is a struct, so this is a copy; any key other than the four arrows returns
                // the same point unchanged.
                Point newPoint = oldPoint;

                switch (key)
                {
                    case ConsoleKey.UpArrow:
                        newPoint.Y -= 1;
                        break;

                    case ConsoleKey.DownArrow:
                        newPoint.Y += 1;
                        break;

                    case ConsoleKey.RightArrow:
                        newPoint.X += 1;
                        break;

                    case ConsoleKey.LeftArrow:
                        newPoint.X -= 1;
                        break;
                }

                return newPoint;
            }

            private MoveResult CheckBorders(Point point, Pers pers)
            {
                // There is no bounds check here: the closed wall border keeps every reachable
                // point inside the strings. For both the player and a box only a space or the
                // target glyph is passable. Boxes are not in the map, so box-on-box collisions are
                // checked separately with GetBoxIndex.
                char charOnTheRoad = m_level[point.Y][point.X];

                switch (pers)
                {
                    case Pers.Man:
                        if (charOnTheRoad == ' ' || charOnTheRoad == charTarget)
                        {
                            return MoveResult.GoodMove;
                        }
                         
                        break;

                    case Pers.Box:
                        if (charOnTheRoad == ' ' || charOnTheRoad == charTarget)
                        {
                            return MoveResult.GoodMove;
                        }

                        break;
                }
                

                return MoveResult.BadMove;
            }

            private void WriteAtPoint(Point point, char ch)
            {
                Console.SetCursorPosition(point.X, point.Y);
                Console.Write(ch);
            }
            #endregion

            /// <summary>
            /// Прорисовка уровня
            /// </summary>
            public void RedrawLevel()
            {
                Console.Clear();

                foreach (string line in m_level)
                {
                    Console.WriteLine(line);
                }

                foreach (Point target in m_targetPoints)
                {
                    WriteAtPoint(target, charTarget);
                }

                // Boxes are drawn after targets and the player, so a box standing on a target
                // shows the box glyph.
                WriteAtPoint(m_ManCoords, charMan);

                foreach (Point boxCoord in m_BoxCoords)
                {
                    WriteAtPoint(boxCoord, charBox);
                }
            }

            /// <summary>
            /// Перемещение в ключу
            /// </summary>
            public override MoveResult Move(ConsoleKey key)
            {
                Point newPoint = MakeNewPoint(m_ManCoords, key);

                // For a non-arrow key, including Escape, newPoint is the player's own cell, which
                // is a space in the map. The move therefore counts as good and only causes a
                // redraw.
                MoveResult checkBorderResult = CheckBorders(newPoint, Pers.Man);

                if (checkBorderResult == MoveResult.BadMove)
                {
                    return checkBorderResult;
                }

                if (checkBorderResult == MoveResult.GoodMove)
                {
                    // Computed even when no box is pushed; the target counting below only acts on
                    // it when boxIndex shows a box was at newPoint.
                    Point newBoxPoint = MakeNewPoint(newPoint, key);

                    int boxIndex = GetBoxIndex(newPoint);

                    if (boxIndex > -1)
                    {
   
                        checkBorderResult = CheckBorders(newBoxPoint, Pers.Box);

                        if(checkBorderResult != MoveResult.GoodMove)
                        {
                            return MoveResult.BadMove;
                        }
                        else
                        {
                            // A box cannot be pushed into another box, even though the map cell is
                            // free.
                            int newBoxIndex = GetBoxIndex(newBoxPoint);

                            if (newBoxIndex > -1)
                            {
                                return MoveResult.BadMove;
                            }
                            else
                            {
                                m_BoxCoords[GetBoxIndex(newPoint)] = newBoxPoint;
                            }
                        }
                    }
                    

                    m_ManCoords = newPoint;

                    bool pointInStart = false;
                    bool pointInEnd = false;

                    // newPoint is the box's old cell and newBoxPoint its new one. Example: a box
                    // at (4,1) pushed right onto target (5,1) starts off-target and ends
                    // on-target, so the count rises by one. Pushing it on to (6,1) starts
                    // on-target and ends off-target, so the count drops by one. Target to target
                    // leaves the count unchanged.
                    if (m_targetPoints.Contains(newBoxPoint))
                    {
                        pointInEnd = true;
                    }

                    if (m_targetPoints.Contains(newPoint))
                    {
                        pointInStart = true;
                    }

                    if (!pointInStart)
                    {
                        if (pointInEnd)
                        {
                            if(boxIndex > -1)
                            {
                                m_TargetPointsDone += 1;
                            }
                        }
                    }
                    else if (!pointInEnd && boxIndex > -1)
                    {
                        m_TargetPointsDone -= 1;
                    }
                    
                    // победа
                    if (m_targetPoints.Length == m_TargetPointsDone)
                    {
                        // Returns before redrawing; ControlLoop redraws and then replaces the
                        // screen with the win message.
                        return MoveResult.WinMove;
                    }
                }


                // ControlLoop also redraws after any result other than BadMove.
                RedrawLevel();
                return MoveResult.GoodMove;
            }

            

            /// <summary>
            /// Linear search for the first box at the given cell; -1 means the cell holds no box.
            /// </summary>
            private int GetBoxIndex(Point boxCoords)
            {
                for(int i = 0; i < m_BoxCoords.Length; i++)
                {
                    if(m_BoxCoords[i] == boxCoords)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Уровни. Напрямую мой код не должен
        /// трогать поля этого класса.
        /// </summary>
        private static Level[] InitLevels()
        {
            Level[] levels = new Level[1];

            // Every row has the same width and the outer frame is closed, which CheckBorders
            // relies on to stay inside the strings. The player, box and target coordinates below
            // all fall on space cells.
            string[] level = new string[] {
    "╔═══════════════════════════════════════════════╗",
    "║                                               ║",
    "╠  ══════════════════════════════════════════  ═╣",
    "║                                               ║",
    "║                                               ║",
    "╚═══════════════════════════════════════════════╝"};

            Point[] targetPoints = new Point[]
            {
                new Point(5, 1),
                new Point(10, 1)
            };

            Point[] boxCoords = new Point[]
            {
                new Point(2, 3),
                new Point(5, 3)
            };

            Point manCoords = new Point(1, 4);

            levels[0] = new Level(level, targetPoints, manCoords, boxCoords);

            return levels;
        }


        static void Main(string[] args)
        {
            Level[] levels = InitLevels();



            ControlLoop(levels);

            // Waits for Enter after a win or after Escape, as the win message asks.
            Console.ReadLine();
        }

        private static void ControlLoop(Level[] levels)
        {
            ConsoleKeyInfo key = new ConsoleKeyInfo();

            // Only the first level is ever played.
            int thisLevelIndex = 0;

            levels[thisLevelIndex].RedrawLevel();

            // основной цикл
            while (key.Key != ConsoleKey.Escape)
            {
                // ReadKey echoes the typed character, but the redraw after a good move clears it.
                // Escape is still passed to Move before the while condition ends the loop.
                key = Console.ReadKey();

                

                MoveResult moveResult = levels[thisLevelIndex].Move(key.Key);


                if (moveResult != MoveResult.BadMove)
                {
                    levels[thisLevelIndex].RedrawLevel();                  

                    // WIN
                    if (moveResult == MoveResult.WinMove)
                    {
                        Console.Clear();
                        Console.WriteLine("Это победа. И тебе нечего больше сказать. \r\n" +
                            "(Когда нечего больше сказать, нажимают Enter.)");

                        return;
                    }
                }
            }
        }
    }
}
