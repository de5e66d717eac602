/*
 * Runs the built game under the script utility, which gives it a pseudo-terminal, and types into
 * it as raw terminal bytes. Play's reader thread appends the game's output to a shared
 * StringBuilder under a lock, and WaitFor polls that buffer until a text appears or the time limit
 * fails the test.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Xunit;

namespace TextGame.Tests
{
    /// <summary>
    /// Runs the built game as a user does, in a pseudo-terminal made by script, and types into it.
    /// </summary>
    public class ConsoleTests
    {
        private static readonly TimeSpan s_wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Starts the game, types the given input once the level is drawn, waits for the given
        /// text, checks that the program then waits for Enter and ends on it, and returns all it
        /// wrote.
        /// </summary>
        private static string Play(string typed, string shown)
        {
            // -q quiets script, -f flushes its output at once, -e passes on the game's exit code
            // and -c gives the command; /dev/null discards the typescript.
            ProcessStartInfo start = new ProcessStartInfo("script", new[] { "-qfec", "dotnet TextGame.dll", "/dev/null" })
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            start.Environment["TERM"] = "xterm";

            using (Process game = Process.Start(start))
            {
                StringBuilder output = new StringBuilder();
                game.OutputDataReceived += (sender, line) =>
                {
                    lock (output)
                    {
                        output.AppendLine(line.Data);
                    }
                };
                game.BeginOutputReadLine();

                try
                {
                    // This corner character appears once the level is drawn.
                    WaitFor(output, "╝");
                    Thread.Sleep(500);
                    game.StandardInput.Write(typed);
                    WaitFor(output, shown);

                    // The game must still be running one second after the awaited text shows.
                    Assert.False(game.WaitForExit(1000), "the game ended before Enter");
                    game.StandardInput.Write("\r");
                    Assert.True(game.WaitForExit((int)s_wait.TotalMilliseconds), "the game did not end on Enter");
                    Assert.Equal(0, game.ExitCode);
                    // The untimed overload also waits for the redirected output to reach its end,
                    // so the returned text is complete.
                    game.WaitForExit();
                    return output.ToString();
                }
                finally
                {
                    // Kills script and its child even when an assertion above has failed.
                    game.Kill(true);
                }
            }
        }

        private static string Arrows(string letters)
        {
            // For example, "CA" becomes ESC [ C ESC [ A, which is right then up.
            return string.Concat(Array.ConvertAll(letters.ToCharArray(), letter => "\u001b[" + letter));
        }

        private static void WaitFor(StringBuilder output, string text)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                lock (output)
                {
                    if (output.ToString().Contains(text))
                    {
                        return;
                    }

                    // Fails with the output so far once the limit passes; the check sits inside
                    // the lock, so the dump matches the text that was searched.
                    Assert.True(clock.Elapsed < s_wait, "no \"" + text + "\" in:\n" + output);
                }

                Thread.Sleep(100);
            }
        }

        [Fact]
        public void TheWinningSequenceShowsTheVictoryAndEnterEndsTheProgram()
        {
            Play(Arrows(LevelTests.WinningKeys), "Это победа");
        }

        [Fact]
        public void EscapeEndsTheGameWithoutVictoryAndEnterEndsTheProgram()
        {
            string output = Play("\u001b", "");

            Assert.DoesNotContain("Это победа", output);
        }
    }
}
