/*
 * Checks what the player sees. Colour schemes change after enough level-ups, and the new scheme
 * reaches the poly material, the camera background, the score texts and the highlighted edges.
 * Every label shows its default text at start, and the score text fades to the scheme's font
 * colour. An orientation event fires when the screen turns.
 */
using System.Linq;
using Galbetro.Components.Manager;
using Galbetro.Components.UI;
using Galbetro.Data.Assets;
using Galbetro.Helpers.Enums;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Galbetro.Tests
{
    public class SceneTests : GameTest
    {
        [Fact]
        public void AfterEnoughHitsTheNextLevelBlendsToTheNextSchemeAndTheEdgesTakeItsColours()
        {
            StartGame();
            var colors = ColorSchemeManager.Instance;
            // Moves the third scheme into second place so that the next change goes to a scheme
            // whose font colour differs from the first.
            var first = colors.Playlist[0];
            var next = colors.Playlist[2];
            colors.Playlist.Remove(next);
            colors.Playlist.Insert(1, next);
            Assert.NotEqual(first.Font, next.Font);
            var material = Poly.GetComponent<Renderer>().material;
            Assert.Same(first, colors.CurrentColorScheme);
            // The poly material's _Light0 colour follows the current scheme's sky colour.
            Assert.Equal(first.MaterialSky, material.GetColor("_Light0"));

            // Two level-ups keep the first scheme; the third clear switches it at once, before the
            // transition ends.
            for (var level = 1; level <= 2; level++)
            {
                ClearLevel();
                WaitUntil(() => Poly.GameState == GameState.Started);
                Assert.Same(first, colors.CurrentColorScheme);
            }

            ClearLevel();
            Assert.Same(next, colors.CurrentColorScheme);
            WaitUntil(() => Poly.GameState == GameState.Started);
            // Once the transition ends, the material, the camera background and all three score
            // texts carry the new scheme's colours.
            Assert.Equal(next.MaterialSky, material.GetColor("_Light0"));
            Assert.Equal(next.GradientBottom, colors.GradientBottomObject.GetComponent<Camera>().backgroundColor);
            var score = Find<ScoreOverlay>();
            Assert.Equal(next.Font, score.ScoreText.color);
            Assert.Equal(next.Font, score.ShareScoreText.color);
            Assert.Equal(next.Font, score.StreakText.color);

            // A hit edge takes the highlight colour and turns its glow object on.
            Hit();
            var lit = Edges.Single(e => e.Lit);
            Assert.Equal(next.Highlight, lit.GetComponent<Renderer>().material.color);
            Assert.True(lit.GlowObject.activeSelf);
        }

        [Fact]
        public void EveryLabelShowsItsEnglishTextAtStart()
        {
            var english = ScriptableObject.CreateInstance<Localization>();
            StartGame();
            var options = Find<OptionsOverlay>();
            var summary = Find<SummaryOverlay>();
            var prompt = Find<PromptOverlay>();
            var score = Find<ScoreOverlay>();

            Assert.Equal("Level 1", score.ScoreText.text);
            Assert.Equal(english.Streak, score.StreakLabel.text);
            Assert.Equal(english.Perfect, score.PerfectText.text);
            Assert.Equal(english.NewTopScore, summary.TopScoreText.text);
            Assert.Equal(english.ChallengeFriends, summary.ChallengeText.text);
            Assert.Equal(english.PlayAgain, summary.RestartText.text);
            Assert.Equal(english.Sure, prompt.AcceptText.text);
            Assert.Equal(english.NoThanks, prompt.RejectText.text);
            Assert.Equal(english.Options, options.OptionsLabel.text);
            Assert.Equal(english.DisableSound, options.SoundOption.text);
            Assert.Equal(english.LevelSelect, options.LevelLabel.text);
            Assert.Equal("Level 1", options.LevelText.text);
            Assert.Equal(english.LanguageSelect, options.LanguageLabel.text);
            Assert.Equal(english.LocalizationName, options.LanguageText.text);
            Assert.Equal(english.RestorePurchases, options.RestoreText.text);
            Assert.Equal(english.Save, options.SaveText.text);
            // The score text starts partly transparent and fades to the scheme's font colour
            // within a second.
            Assert.True(score.ScoreText.color.a < 1f);
            Wait(1f);
            Assert.Equal(ColorSchemeManager.Instance.CurrentColorScheme.Font, score.ScoreText.color);
        }

        [Fact]
        public void TheOrientationTrackerFiresWhenTheScreenTurns()
        {
            StartGame();
            // Listen counts only fires from now on, and no change arrives while the screen stays
            // 720 by 1280.
            var changes = Listen(30001);
            Wait(0.5f);
            Assert.Empty(changes);

            Screen.width = 1280;
            Screen.height = 720;
            // The finally block restores portrait size even if the wait fails, since the
            // constructor does not reset the screen for later tests.
            try
            {
                Wait(0.2f);
            }
            finally
            {
                Screen.width = 720;
                Screen.height = 1280;
            }
            // Exactly one fire, whose data is the new width over height: 1280 / 720, about 1.78.
            Assert.Equal(new object[] { 1280f / 720f }, changes);
        }
    }
}
