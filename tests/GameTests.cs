using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    // Starts the game as its start does, on the display that the test command gives, and drives
    // the pointer with xdotool. One class, so that no two games share the pointer at once.
    public class GameTests : IDisposable
    {
        private readonly Process game = Process.Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmallBasicProgram.exe"));
        private readonly string window;

        public GameTests()
        {
            window = Find("Graphics Window", 20000);
            Assert.NotNull(window);
        }

        public void Dispose()
        {
            if (!game.HasExited)
                game.Kill();
            game.WaitForExit();
        }

        private static string Xdotool(string arguments)
        {
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output.Trim();
            }
        }

        // The first window with this title, if one shows within the time.
        private static string Find(string title, int milliseconds)
        {
            for (Stopwatch clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < milliseconds; Thread.Sleep(100))
            {
                string found = Xdotool("search --name \"" + title + "\"");
                if (found != "")
                    return found.Split('\n')[0];
            }
            return null;
        }

        private void MovePointer(int x)
        {
            Xdotool("mousemove --window " + window + " " + x + " 400");
        }

        [Fact]
        public void BallFallsOutWhenThePaddleIsAway()
        {
            MovePointer(50);
            Assert.NotNull(Find("GAME OVER", 10000));
        }

        [Fact]
        public void PaddleUnderTheBallBouncesIt()
        {
            // Twice, so that the paddle moves even if the first move came before it was made. The
            // ball starts at 320,320 and is 16 wide, so 328 centres the paddle under it.
            MovePointer(300);
            Thread.Sleep(200);
            MovePointer(328);
            Assert.Null(Find("GAME OVER", 4000));
        }

        [Fact]
        public void ClickEndsTheProgram()
        {
            MovePointer(100);
            Xdotool("click 1");
            Assert.True(game.WaitForExit(10000));
        }
    }
}
