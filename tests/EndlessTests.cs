/*
 * Plays Endless mode. Each hit adds to the score and the streak, and clearing a shape advances to
 * the next, larger shape. The streak counter fades in, and a miss shrinks the poly and resets the
 * streak without ending the run. The second test traces how a miss takes back one hit while the
 * score keeps its peak.
 */
using System.Linq;
using Galbetro.Components.Managers;
using Galbetro.Components.UI;
using Galbetro.Helpers.Enums;
using Xunit;

namespace Galbetro.Tests
{
    public class EndlessTests : GameTest
    {
        [Fact]
        public void EndlessScoresStreaksGrowsShrinksAndAdvancesTheShapes()
        {
            LocalDataHelper.GameMode = GameMode.Endless;
            StartGame();
            var score = Find<ScoreOverlay>();
            Assert.Equal("0", score.ScoreText.text);
            // Endless starts on a four-edge shape, whereas a Levels run starts with three.
            Assert.Equal(4, Edges.Length);

            Hit();
            Assert.Equal(1, Poly.Score);
            Assert.Equal("1", score.ScoreText.text);

            // Clearing every edge advances the level, passing through a transition before the
            // state returns to Started.
            ClearLevel();
            WaitUntil(() => Poly.GameState == GameState.Started);
            Assert.Equal(2, Poly.Level);
            Assert.Equal("Pentahedron", Poly.Name);

            ClearLevel();
            WaitUntil(() => Poly.GameState == GameState.Started);
            Assert.Equal("Stellated Hexahedron", Poly.Name);
            // By the third shape the poly has grown beyond unit scale, while the streak container
            // is still hidden.
            Assert.True(Poly.transform.localScale.x > 1f);
            Assert.Equal(0f, score.StreakContainer.CanvasGroup.alpha);

            // One hit plus the remaining three of four edges, then all five of the Pentahedron,
            // make nine. This hit makes the streak and score 10, and the streak container fades in
            // within 0.1 seconds.
            Hit();
            Assert.Equal(10, Poly.HitStreak);
            Assert.Equal("10", score.StreakText.text);
            Wait(0.1f);
            Assert.Equal(1f, score.StreakContainer.CanvasGroup.alpha);

            var before = Poly.transform.localScale.x;
            // The miss shrinks the poly within 0.2 seconds and resets the streak, while the score
            // stays at 10 and the run goes on.
            Miss();
            Wait(0.2f);
            Assert.True(Poly.transform.localScale.x < before);
            Assert.Equal(0, Poly.HitStreak);
            Assert.Equal(10, Poly.Score);
            Assert.Equal(GameState.Started, Poly.GameState);
        }

        [Fact]
        public void AMissTakesBackOneHitButTheScoreKeepsItsPeak()
        {
            LocalDataHelper.GameMode = GameMode.Endless;
            StartGame();
            Hit();
            Hit();
            // After two hits the miss drops EdgesHit to 1 while Score stays at 2. The next hit
            // brings EdgesHit back to 2 without raising the score, and only the hit after that
            // makes 3; the streak has counted 2 since the miss.
            Miss();
            Assert.Equal(1, Poly.EdgesHit);
            Assert.Equal(2, Poly.Score);

            Hit();
            Assert.Equal(2, Poly.Score);
            Hit();
            Assert.Equal(3, Poly.Score);
            Assert.Equal(2, Poly.Streak);
        }
    }
}
