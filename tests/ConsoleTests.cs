/*
 * Runs the console start as a separate process and talks to it over standard input and output. One
 * test plays interactively, asking for one state line at a time and tapping whenever that line
 * ends with "facing unlit". The other test feeds a fixed script and checks the whole printed
 * output.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Galbetro.Tests
{
    public class ConsoleTests : GameTest
    {
        [Fact]
        public void StateTellsWhatATapWouldHitSoAPlayerCanAimThroughALevel()
        {
            using var play = StartPlay();
            play.StandardInput.WriteLine("wait 0.5");
            string state;
            // Each pass asks for one state line and answers with either a tap or a 0.1-second
            // wait. The loop ends once the state reports level 2, and it gives up after 500
            // passes.
            for (var i = 0; !(state = Ask(play, "state")).Contains("level 2,"); i++)
            {
                Assert.True(i < 500, "timed out");
                Assert.Contains("state Started", state);
                play.StandardInput.WriteLine(state.EndsWith("facing unlit") ? "tap" : "wait 0.1");
            }
            // Closing input ends the command stream; WaitForExit then waits for the process to
            // finish.
            play.StandardInput.Close();
            play.WaitForExit();
        }

        [Fact]
        public void IncompleteCommandsAreUnknownAndScreenListsTheLinksOpenedSinceTheLast()
        {
            var output = Play("swipe\nwait x\nclick\nclick SummaryOverlay.OnLike\nscreen\nscreen\nstate\n");
            Assert.Contains("unknown command: swipe\n", output);
            Assert.Contains("unknown command: wait x\n", output);
            Assert.Contains("unknown command: click\n", output);
            // Both screen commands come after the single OnLike click, yet only one opened line
            // appears, because the second screen has no new links to list.
            Assert.Single(Regex.Matches(output, "opened fb://facewebmodal/"));
            Assert.Contains("top level 1", output);
        }

        /// <summary>
        /// Used only with commands that answer with exactly one line; ReadLine blocks until the
        /// process prints it.
        /// </summary>
        private static string Ask(System.Diagnostics.Process play, string command)
        {
            play.StandardInput.WriteLine(command);
            return play.StandardOutput.ReadLine();
        }
    }
}
