/*
 * Plays Levels mode. It starts on the three-edge Trihedron, and clearing every edge passes to the
 * next shape and saves the new top level. Later tests cover the Perfect text on a fast clear, the
 * shape each level gets, and hitting an inner side of a serrated shape. The last test shows that
 * preferences reach another process only after CachedPlayerPrefs is flushed.
 */
using System.Linq;
using Galbetro.Components.Managers;
using Galbetro.Components.UI;
using Galbetro.Data.Assets;
using Galbetro.Helpers;
using Galbetro.Helpers.Enums;
using UnityEngine;
using Xunit;

namespace Galbetro.Tests
{
    public class LevelsTests : GameTest
    {
        [Fact]
        public void ClearingTheEdgesPassesTheLevelAndKeepsTheTopLevel()
        {
            StartGame();
            Assert.Equal(GameMode.Levels, LocalDataHelper.GameMode);
            Assert.Equal("Trihedron", Poly.Name);
            Assert.Equal(3, Edges.Length);

            Hit();
            Assert.Equal(1, Poly.EdgesHit);
            // A hit lights the edge it strikes, so exactly one edge is now lit.
            Assert.Single(Edges, e => e.Lit);

            ClearLevel();
            // The last hit puts the poly into Transition at once; Started returns with the next
            // shape.
            Assert.Equal(GameState.Transition, Poly.GameState);
            WaitUntil(() => Poly.GameState == GameState.Started);

            Assert.Equal(2, Poly.StartLevel);
            Assert.Equal("Tetrahedron", Poly.Name);
            Assert.Equal(4, Edges.Length);
            Assert.All(Edges, e => Assert.False(e.Lit));
            Assert.Equal("Level 2", Find<ScoreOverlay>().ScoreText.text);
            // A new process reading the same preferences file reports top level 2, so the level-up
            // was written out.
            Assert.Contains("top level 2", Play("state\n"));
        }

        [Fact]
        public void ALevelClearedWithinATurnAndAFifthShowsPerfect()
        {
            StartGame();
            var text = Find<ScoreOverlay>().PerfectText;
            ClearLevel();
            WaitUntil(() => Poly.GameState == GameState.Started);
            // The first clear leaves the Perfect text transparent; only the second clear here
            // shows it.
            Assert.Equal(0f, text.color.a);

            ClearLevel();
            Assert.Equal(ScriptableObject.CreateInstance<Localization>().Perfect, text.text);
            Assert.Equal(1f, text.color.a);
        }

        /// <summary>
        /// The number of sides does not follow the level by a fixed offset: level 4 gives 6, level
        /// 8 gives 10, level 11 gives 11 and level 30 gives 21.
        /// </summary>
        [Theory]
        [InlineData(4, 6, "Stellated Hexahedron")]
        [InlineData(8, 10, "Serrated Decahedron")]
        [InlineData(11, 11, "Hendecahedron")]
        [InlineData(30, 21, "Serrated Icosihenahedron")]
        public void EachLevelHasItsShape(int level, int sides, string name)
        {
            // Setting the top level before the start makes the first run begin at that level.
            LocalDataHelper.TopLevel = level;
            StartGame();

            Assert.Equal(sides, Poly.Sides);
            Assert.Equal(sides, Edges.Length);
            Assert.Equal(name, Poly.Name);
        }

        [Fact]
        public void ASideNearerTheCentreThanItsNeighboursIsHitWhenItFacesTheShooter()
        {
            LocalDataHelper.TopLevel = 17;
            StartGame();
            Assert.Equal("Serrated Pentadecahedron", Poly.Name);
            // The edge with the shortest local position vector is the side set nearer the centre.
            var inner = Edges.OrderBy(e => e.transform.localPosition.magnitude).First();

            // Waiting for that exact edge to face the shooter squarely, then tapping, must light
            // it and no other.
            Shoot(e => e == inner);
            Assert.True(inner.Lit);
            Assert.Single(Edges, e => e.Lit);
        }

        [Fact]
        public void PreferencesOutliveARestartOnlyOnceFlushed()
        {
            // The setter caches the value: it reads back at once in this process, but a new
            // process still sees level 1 until Flush writes it out.
            LocalDataHelper.TopLevel = 5;
            Assert.Equal(5, LocalDataHelper.TopLevel);
            Assert.Contains("top level 1", Play("state\n"));

            CachedPlayerPrefs.Flush();
            Assert.Contains("top level 5", Play("state\n"));
        }
    }
}
